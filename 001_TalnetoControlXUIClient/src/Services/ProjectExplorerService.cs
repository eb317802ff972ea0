/*
 * Builds the fixed tree the project explorer shows, entirely in memory from hard-coded names.
 * LoadAllSectionsAsync is the entry point: it makes an unnamed root, awaits the Modules tree from
 * LoadModules, then awaits each section loader in turn and wraps its flat list in a folder node
 * through SectionFolder. Each loader first awaits a 10 ms Task.Delay and then creates new
 * FileExplorerViewModel objects with fresh Guid identifiers, so every call returns a separate tree
 * whose identifiers differ from any earlier call. No state is kept between calls, and apart from
 * the root every node uses the same text for Name and Description.
 */
using Avalonia.Controls.Shapes;

using Talneto.ControlX.UIClient.Models;
using Talneto.ControlX.UIClient.ViewModels.Explorers;
using Talneto.ControlX.UIClient.ViewModels.Explorers.BaseModels;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.Services;

/// <summary>
/// Holds no fields, so its methods share no state and can be called in any order; none depends on
/// another having run first.
/// </summary>
public class ProjectExplorerService : IProjectExplorerService
{
    /// <summary>
    /// Loads all project sections and returns them as a hierarchical structure of FileExplorerViewModel objects.
    /// </summary>
    public async Task<FileExplorerViewModel> LoadAllSectionsAsync()
    {
        // Create root folder
        var rootFolder = new FileExplorerViewModel
        {
            Identifier = Guid.NewGuid(),
            Name = string.Empty,
            Description = "Project Root",
            Children = []
        };

        // Modules comes first and is added as returned, without SectionFolder, because LoadModules
        // already yields a named folder node with its own nested tree rather than a flat list.
        var modules = await LoadModules();
        // Load all sections
        rootFolder.Children.Add(modules);
        // Each loader is awaited before the next starts, so the root's children follow the order
        // of these calls: Modules, Devices, PLC Programs, HMI Pages, Visualizations, Alarms,
        // External Sources. SectionFolder uses the loader's list itself as Children, so the folder
        // and the loader's result are the same list object. Seven 10 ms delays run one after
        // another, so building the whole tree waits roughly 70 ms or more.
        rootFolder.Children.Add(SectionFolder("Devices", await LoadDevicesAsync()));
        rootFolder.Children.Add(SectionFolder("PLC Programs", await LoadPlcProgramsAsync()));
        rootFolder.Children.Add(SectionFolder("HMI Pages", await LoadHmiPagesAsync()));
        rootFolder.Children.Add(SectionFolder("Visualizations", await LoadVisualizationsAsync()));
        rootFolder.Children.Add(SectionFolder("Alarms", await LoadAlarmsAsync()));
        // After this add the root holds exactly seven children, each a folder whose Name equals
        // its Description.
        rootFolder.Children.Add(SectionFolder("External Sources", await LoadExternalSourcesAsync()));

        // The root's Name is an empty string, so only its Description carries text.
        return rootFolder;
    }

    /// <summary>
    /// One folder node holding a section's flat list, as Modules is one node holding its tree.
    /// </summary>
    private static FileExplorerViewModel SectionFolder(string name, List<FileExplorerViewModel> items) =>
        new() { Identifier = Guid.NewGuid(), Name = name, Description = name, Children = items };

    /// <summary>
    /// Returns one Modules node with two children, Core Modules and Application Modules, nested up
    /// to three levels below it. Group nodes get Children through a collection expression or new(),
    /// while leaf nodes leave Children unassigned and keep whatever default FileExplorerViewModel
    /// gives it.
    /// </summary>
    public async Task<FileExplorerViewModel> LoadModules()
    {
        // The delay makes the method complete asynchronously like the other loaders; the tree
        // built after it does not depend on anything awaited.
        await Task.Delay(10);
        // Built as one nested object initializer, so every Guid.NewGuid call runs when this
        // statement executes and all nodes get new identifiers on each call.
        var modules = new FileExplorerViewModel
        {
            Identifier = Guid.NewGuid(),
            Name = "Modules",
            Description = "Modules",
            Children = new()
            {
                new FileExplorerViewModel
                {
                    // Core Modules has fourteen children: seven groups (IO Modules ID, Project
                    // Area, Authentication, User Authorization, Engineering Station to Device
                    // Access, Linux, Display and Control Unit) and seven leaves (LED, Supply,
                    // System Performance, Information, Identification, License Management,
                    // History).
                    Identifier = Guid.NewGuid(),
                    Name = "Core Modules",
                    Description = "Core Modules",
                    Children =[
                        new FileExplorerViewModel{
                            // IO Modules ID groups five leaves, from Digital to Extension Slot, in
                            // the order written.
                            Identifier = Guid.NewGuid(),
                            Name = "IO Modules ID",
                            Description = "IO Modules ID",
                            Children = [
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Digital",
                                    Description = "Digital",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Analog",
                                    Description = "Analog",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "RTC",
                                    Description = "RTC",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Memory",
                                    Description = "Memory",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Extension Slot",
                                    Description = "Extension Slot",
                                }

                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Project Area",
                            Description = "Project Area",
                            Children = [
                                 new FileExplorerViewModel{
                                    // Project Area holds three leaves about project data and
                                    // addresses.
                                    Identifier = Guid.NewGuid(),
                                    Name = "Project Area Data",
                                    Description = "Project Area Data",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Variable Address",
                                    Description = "Variable Address",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "I/O Address",
                                    Description = "I/O Address",
                                }
                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Authentication",
                            Description = "Authentication",
                            Children = [
                                 new FileExplorerViewModel{
                                    // Authentication holds three leaves: users, user groups and
                                    // directory access.
                                    Identifier = Guid.NewGuid(),
                                    Name = "Users",
                                    Description = "Users",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "User Groups",
                                    Description = "User Groups",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Active Directory / LDAP",
                                    Description = "Active Directory / LDAP",
                                }
                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "User Authorization",
                            Description = "User Authorization",
                            Children = [
                                 new FileExplorerViewModel{
                                    // User Authorization has a single child, so it still shows as
                                    // a group node.
                                    Identifier = Guid.NewGuid(),
                                    Name = "Access Rights",
                                    Description = "Access Rights",
                                }
                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "LED",
                            Description = "LED",
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Supply",
                            Description = "Supply",
                        },
                                                 new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "System Performance",
                            Description = "System Performance",
                        },

                				  new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Engineering Station to Device Access",
                            Description = "Engineering Station to Device Access",
									Children =[
										new FileExplorerViewModel{
											// These six children list Name before Identifier;
											// initializer order has no effect on the result, and
											// each still gets its own Guid.
											Name="Basic Device Setting",
											Description="Basic Device Setting",
											Identifier=Guid.NewGuid()
										},
										new FileExplorerViewModel{
											Name="IP Address Settings",
											Description="IP Address Settings",
											Identifier=Guid.NewGuid()
										},
										new FileExplorerViewModel{
											Name="Exchange Application Data",
											Description="Exchange Application Data",
											Identifier=Guid.NewGuid()
										},
										new FileExplorerViewModel{
											Name="Web Service",
											Description="Web Service",
											Identifier=Guid.NewGuid()
										},
										new FileExplorerViewModel{
											Name="Firewall",
											Description="Firewall",
											Identifier=Guid.NewGuid()
										},
										new FileExplorerViewModel{
											Name="E-Mail",
											Description="E-Mail",
											Identifier=Guid.NewGuid()
										}
                            ]
										
									},
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Linux",
                            Description = "Linux",

										Children=[
											new FileExplorerViewModel{
                            // Linux groups five settings leaves, starting with Basic Settings.
                            Identifier = Guid.NewGuid(),
                            Name = "Basic Settings",
                            Description = "Basic Settings",
													
											},
											new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Autorun",
                            Description = "Autorun",
													
											},
											new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Process Daemon",
                            Description = "Process Daemon",
													
											},
											new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "SD and Discs",
                            Description = "SD and Discs",
													
											},
											new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Extensions",
                            Description = "Extensions",
													
											}
										]
                    },
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Display and Control Unit",
                            Description = "Display and Control Unit",

										Children = [
                    					new FileExplorerViewModel{
                            // Display and Control Unit groups three leaves: Function Keys,
                            // Internal HMI and OP Mode.
                            Identifier = Guid.NewGuid(),
                            Name = "Function Keys",
                            Description = "Function Keys",
                    					},
                    				new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Internal HMI",
                            Description = "Internal HMI",
                    					},
                    				new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "OP Mode",
                            Description = "OP Mode",
                    					}
                    ]
                    },
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Information",
                            Description = "Information"
                    				
                    },
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Identification",
                            Description = "Identification"
                    				
                    },
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "License Management",
                            Description = "License Management"
                    				
                    },
                    new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "History",
                            Description = "History",
                    				
                    }
               ]

                },
                  new FileExplorerViewModel
                {
                    Identifier = Guid.NewGuid(),
                    Name = "Application Modules",
                    Description = "Application Modules",
                     Children =[
                        new FileExplorerViewModel{
                            // Application Modules has five children: OPC UA, Trends, Event, a
                            // second node named Trends, and Vpn; Event and Vpn are leaves.
                            Identifier = Guid.NewGuid(),
                            Name = "OPC UA",
                            Description = "OPC UA",
                            Children = [
                                 new FileExplorerViewModel{
                                    // OPC UA groups seven server leaves, from DA Server to PA
                                    // Server.
                                    Identifier = Guid.NewGuid(),
                                    Name = "DA Server",
                                    Description = "DA Server",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "HDA Server",
                                    Description = "HDA Server",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "AC Server",
                                    Description = "AC Server",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Web Services",
                                    Description = "Web Services",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "NMA Server",
                                    Description = "NMA Server",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "PA-DI Server",
                                    Description = "PA-DI Server",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "PA Server",
                                    Description = "PA Server",
                                }

                            ]
                        },
                         new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Trends",
                            Description = "Trends",
                            Children = [
                                 new FileExplorerViewModel{
                                    // This first Trends node holds two leaves, sampling and
                                    // archiving.
                                    Identifier = Guid.NewGuid(),
                                    Name = "Trend Sampling",
                                    Description = "Trend Sampling",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Trend Archiving",
                                    Description = "Trend Archiving",
                                },
                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Event",
                            Description = "Event"
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Trends",
                            Description = "Trends",
                            Children = [
                                 new FileExplorerViewModel{
                                    // This Trends node shares its Name with the one above but
                                    // holds six different leaves, SQL to IOT; only the Identifier
                                    // tells the two apart.
                                    Identifier = Guid.NewGuid(),
                                    Name = "SQL",
                                    Description = "SQL",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "ODBC",
                                    Description = "ODBC",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "OPC HDA",
                                    Description = "OPC HDA",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "Push",
                                    Description = "Push",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "XLSX",
                                    Description = "XLSX",
                                },
                                 new FileExplorerViewModel{
                                    Identifier = Guid.NewGuid(),
                                    Name = "IOT",
                                    Description = "IOT",
                                }
                            ]
                        },
                        new FileExplorerViewModel{
                            Identifier = Guid.NewGuid(),
                            Name = "Vpn",
                            Description = "Vpn",
                        },
                    ]

                }
            }
        };

        // The caller gets the whole tree in one node; nothing here keeps a reference to it.
        return modules;
    }
    /// <summary>
    /// Loads devices from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadDevicesAsync()
    {
        // Every section loader starts with the same 10 ms delay before building its list.
        await Task.Delay(10);
        // Four device leaves, Device1 to Device4 in that order, none with Children set.
        var items = new List<FileExplorerViewModel>
        {
            new() {Identifier = Guid.NewGuid(), Name= "Device1", Description = "Device1", },
            new() {Identifier = Guid.NewGuid(), Name = "Device2", Description = "Device2" },
            new() {Identifier = Guid.NewGuid(), Name = "Device3", Description = "Device3" },
            new() {Identifier = Guid.NewGuid(), Name = "Device4", Description = "Device4" }
        };
        // A new list is returned on each call, so LoadAllSectionsAsync can hand it straight to
        // SectionFolder as the folder's Children.
        return items;
    }

    /// <summary>
    /// Loads PLC programs from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadPlcProgramsAsync()
    {
        await Task.Delay(10);
        // Two program leaves, Project1 and Project2, become the children of the PLC Programs
        // folder.
        var items = new List<FileExplorerViewModel>
        {
            new() { Identifier = Guid.NewGuid(), Name = "Project1", Description = "Project1" },
            new() { Identifier = Guid.NewGuid(), Name = "Project2", Description = "Project2" }
        };
        return items;
    }

    /// <summary>
    /// Loads HMI pages from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadHmiPagesAsync()
    {
        await Task.Delay(10);
        // Two page leaves, Page1 and Page2, become the children of the HMI Pages folder.
        var items = new List<FileExplorerViewModel>
        {
            new() { Identifier = Guid.NewGuid(), Name = "Page1", Description = "Page1" },
            new() { Identifier = Guid.NewGuid(), Name = "Page2", Description = "Page2" }
        };
        return items;
    }


    /// <summary>
    /// Loads visualization pages from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadVisualizationsAsync()
    {
        await Task.Delay(10);
        // Two visualization leaves, shown under Visualizations in the order listed.
        var items = new List<FileExplorerViewModel>
        {
            new() { Identifier = Guid.NewGuid(), Name = "Visualization1", Description = "Visualization1" },
            new() { Identifier = Guid.NewGuid(), Name = "Visualization2", Description = "Visualization2" }
        };
        return items;
    }

    /// <summary>
    /// Loads alarms from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadAlarmsAsync()
    {
        await Task.Delay(10);
        // Two alarm leaves, shown under Alarms in the order listed.
        var items = new List<FileExplorerViewModel>
        {
            new() { Identifier = Guid.NewGuid(), Name = "Alarm1", Description = "Alarm1" },
            new() { Identifier = Guid.NewGuid(), Name = "Alarm2", Description = "Alarm2" }
        };
        return items;
    }



    /// <summary>
    /// Loads external sources from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    public async Task<List<FileExplorerViewModel>> LoadExternalSourcesAsync()
    {
        // Simulate small delay for async consistency
        await Task.Delay(10);
        // Here the two sources are built as separate variables first; the result has the same
        // shape as the other loaders, two leaf nodes.
        var source1 = new FileExplorerViewModel
        {
            Identifier = Guid.NewGuid(),
            Name = "Source1",
            Description = "Source1"
        };
        var source2 = new FileExplorerViewModel
        {
            Identifier = Guid.NewGuid(),
            Name = "Source2",
            Description = "Source2"
        };
        // The list order, source1 then source2, is the order shown under External Sources.
        var items = new List<FileExplorerViewModel> { source1, source2 };
        return items;
    }
}
