/*
 * Holds a ControlXService and a set of LAN entries together as one record.
 */
using System.Collections.Generic;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels.Dialogs;

/// <summary>
/// The sequence is stored as passed, so later changes to its source show through.
/// </summary>
public record SelectIpDialogParam(
    ControlXService ControlXService,
    IEnumerable<LanInfoDto> AvailableLanInfo
);
