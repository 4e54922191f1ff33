namespace Weldato.Dentrix.Core.Dentrix
{
    /// What the passphrase dialog was found as.
    internal enum PassphraseDialogState
    {
        NotPresent,
        Visible,
        Revealed,
    }

    /// Dentrix's credential dialog, which registration can open behind other
    /// windows or hidden.
    internal interface IPassphraseDialog
    {
        /// Shows and brings forward a hidden dialog.
        PassphraseDialogState RevealIfHidden();
    }
}
