/*
 * Event data for MqttFileDownloader.DownloadStarted; it carries no values.
 */
namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

public class MqttDownloadStartedArgs : EventArgs
{
}
