/*
 * Places a phone call: Execute gives args[0] to a PhoneCallTask as the number and shows it;
 * nothing is sent back to the page.
 */
namespace CyreZo.Commands
{
    using Microsoft.Phone.Tasks;

    public class TelephonyCallCommand : PhoneGapCommand
    {
        /// <summary>
        /// Telephony/Call Implementation. Executes phone call task.
        /// </summary>
        /// <param name="args">Single argument - phone number.</param>
        public override void Execute(params string[] args)
        {
            var phone = new PhoneCallTask
            {
                PhoneNumber = args[0]
            };

            phone.Show();
        }
    }
}
