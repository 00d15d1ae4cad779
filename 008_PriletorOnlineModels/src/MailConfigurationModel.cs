/*
 * Holds outgoing mail server settings and checks them with IsValid, which needs a valid email
 * address, a valid host, a non-empty password and a non-zero port.
 */
using System;
using System.Text.RegularExpressions;

namespace Priletor.Online.Models
{
    public class MailConfigurationModel
    {
        public MailConfigurationModel()
        { }

        public string ServerAddress { get; set; }

        public string SenderAddress { get; set; }

        public string SenderPassword { get; set; }

        public int ServerPort { get; set; }


        public bool UseSSL { get; set; }


        /// <summary>
        /// Each read builds new regexes. The &amp;&amp; chain stops at the first failed check, so
        /// an invalid sender address skips the host check.
        /// </summary>
        public bool IsValid => EmailIsValid(SenderAddress) && UrlIsValid(ServerAddress) && !String.IsNullOrEmpty(SenderPassword) && ServerPort != 0;


        private bool EmailIsValid(string mail)
        {
            if (String.IsNullOrEmpty(mail)) return false;

            var regex = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);

            return regex.IsMatch(mail);
        }

        private bool UrlIsValid(string input)
        {
            try
            {
                // Allows an optional http or https prefix but needs at least one dot, so
                // "localhost" fails. A null input makes IsMatch throw ArgumentNullException, which
                // the catch turns into false.
                Regex regex = new Regex(@"^(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                return regex.IsMatch(input);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
