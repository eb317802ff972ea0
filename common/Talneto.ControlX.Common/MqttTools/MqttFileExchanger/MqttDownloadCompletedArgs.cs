namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

public class MqttDownloadCompletedArgs : EventArgs
{
}
