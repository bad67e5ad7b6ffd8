using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Talvora.Core.Player;

namespace Conductor.Util
{
    public static class RemoteSupport
    {
        private const string SupportAddress = "support@talvora.example";

        /// <summary>
        /// An e-mail to support, for the mail app, with this phone's and the player's information;
        /// the player's identity must be loaded (LoadInformationAsync).
        /// </summary>
        public static Task<Intent> CreateRemoteSupportEmailAsync(this Context context, ITalvora talvora)
        {
            var body = new StringBuilder()
                .AppendLine("Player")
                .AppendLine($"Name: {talvora.Name}")
                .AppendLine($"Model: {talvora.Model}")
                .AppendLine($"Software version: {talvora.SystemSoftwareVersion}")
                .AppendLine($"IP address: {talvora.ConnectionInfo?.IPV4Address}")
                .AppendLine()
                .AppendLine("Phone")
                .AppendLine($"Device: {DeviceUtility.DeviceName}")
                .AppendLine($"OS: {DeviceUtility.OSVersion}")
                .AppendLine($"App version: {context.GetAppVersion(true)}")
                .AppendLine($"Wi-Fi: {context.GetSSID()}")
                .AppendLine($"IP address: {context.GetIPAddress()}")
                .AppendLine($"MAC address: {context.GetMACAddress()}");

            var intent = new Intent(Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, new[] { SupportAddress });
            intent.PutExtra(Intent.ExtraSubject, $"Remote support: {talvora.Name} ({talvora.Model})");
            intent.PutExtra(Intent.ExtraText, body.ToString());

            return Task.FromResult(intent);
        }
    }
}
