using System.Windows.Forms;
using VZUtil;

namespace NortaRix
{
    /// <summary>
    /// Codes run without gaps from 49 to 75, one per window event. Appending a member means taking
    /// 76 next, and existing values must stay fixed.
    /// </summary>
    public enum BroswerEventType
    {
       Show = 49,
       Close = 50,
       LoadUri = 51,
       Kill = 52,
       OpenMaterial = 53,
       ShowMaterialDetail = 54,
       SendPushStreamChartData = 55,
       SendPushStreamSummaryData = 56,
       SendDeviceChartData = 57,
       SendDeviceChartSummartData = 58,
       SwitchVpoly = 59,
       GainFeature = 60,
       RestartClient = 61,
       SaveBrand = 62,
       ChangeBrand = 63,
       Logout = 64,
       OpenUrlOnBroswer = 65,
       LetterRead = 66,
       Authorization = 67,
       SetSwitchEthernet = 68,
       BindService = 69,
       SaveNotRestartClient = 70,
       LogoutRecvClient = 71,
       BroswerOpened = 72,
       WXQRCode = 73,
       Login = 74,
       KuaiShouAuthor = 75
    }

}
