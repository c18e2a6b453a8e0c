/*
 * A dialog for editing a mail account's incoming and outgoing server options. The constructor
 * copies the SSL protocol, SSL mode, authentication methods, custom-option flags and custom
 * outgoing credentials into editors, casting stored integers to their mail enums. The OK handler
 * casts the editor values back to integers and writes them onto the same account object. Changes
 * reach the account only in that handler.
 */
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using System.Windows;

namespace LanvaNo.Windows
{
    public partial class CustomMailAccountOptionWindow : BaseWindow
    {
        /// <summary>
        /// Held by reference, so the caller's account is mutated directly when OK is clicked.
        /// </summary>
        private readonly MailAccount mailAccount;

        public CustomMailAccountOptionWindow(MailAccount account)
        {
            InitializeComponent();

            mailAccount = account;

            // The casts let the editors show named enum values, while the account stores plain
            // integers.
            cbeIncomingSSLProtocol.EditValue = (MailSslProtocol)account.IncomingServer.SslProtocol;
            cbeIncomingServerSSlMode.EditValue = (MailSslMode)account.IncomingServer.SslMode;
            cbeIncomingServerAuthMethods.EditValue = (MailAuthenticationMethods)account.IncomingServer.AuthenticationMethods;

            cbeOutgoingSSLProtocol.EditValue = (MailSslProtocol)account.OutgoingServer.SslProtocol;
            cbeOutgoingServerSSlMode.EditValue = (MailSslMode)account.OutgoingServer.SslMode;
            cbeOutgoingServerAuthMethods.EditValue = (MailAuthenticationMethods)account.OutgoingServer.AuthenticationMethods;

            ceUseCustomOption.EditValue = account.UseCustomOption;
            ceUseCustomAccount.EditValue = account.OutgoingServer.UseCustomAccount;

            teCustomAccount.EditValue = account.OutgoingServer.CustomAccount;

            try
            {
                // The stored password is decrypted with the same key that the OK handler uses to
                // encrypt it.
                pbeCustomAccountPassword.EditValue = account.OutgoingServer.CustomAccountPassword.Decrypt(BcryptHelper.PasswordEncryptionKey);
            }
            catch
            {
                // A decryption failure clears the field and shows the recovery notice instead of
                // failing the dialog.
                pbeCustomAccountPassword.EditValue = string.Empty;
                tbPasswordRecovery.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            mailAccount.UseCustomOption = ceUseCustomOption.EditValue.CastToBool();

            mailAccount.IncomingServer.SslProtocol = (int)cbeIncomingSSLProtocol.EditValue;
            mailAccount.IncomingServer.SslMode = (int)cbeIncomingServerSSlMode.EditValue;
            mailAccount.IncomingServer.AuthenticationMethods = (int)cbeIncomingServerAuthMethods.EditValue;

            mailAccount.OutgoingServer.SslProtocol = (int)cbeOutgoingSSLProtocol.EditValue;
            mailAccount.OutgoingServer.SslMode = (int)cbeOutgoingServerSSlMode.EditValue;
            mailAccount.OutgoingServer.AuthenticationMethods = (int)cbeOutgoingServerAuthMethods.EditValue;

            mailAccount.OutgoingServer.UseCustomAccount = ceUseCustomAccount.EditValue.CastToBool();
            mailAccount.OutgoingServer.CustomAccount = (string)teCustomAccount.EditValue;
            // After a failed decryption, clicking OK stores an encrypted empty string unless a new
            // password was typed.
            mailAccount.OutgoingServer.CustomAccountPassword = ((string)pbeCustomAccountPassword.EditValue).Encrypt(BcryptHelper.PasswordEncryptionKey);

            // Signals acceptance to the caller, after every field has been written back.
            DialogResult = true;
        }
    }
}
