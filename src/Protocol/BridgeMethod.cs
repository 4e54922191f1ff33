namespace Weldato.Dentrix.Core.Protocol
{
    /// The methods a request frame can name.
    internal enum BridgeMethod
    {
        GetPracticeInfo,
        GetActivePatient,
        ListDocumentTypes,
        FindDocuments,
        AddClinicalNote,
        ImportDocument,
        RefreshChart,
        Register,
    }

    /// One method of the protocol: its name, and the work a request does.
    internal interface IBridgeMethod
    {
        BridgeMethod Method { get; }

        /// The returned value becomes the result frame's result.
        object Invoke(RequestParams parameters);
    }

    /// The stages of registration reported as progress frames.
    internal enum RegisterStage
    {
        PassphraseDialog,
    }
}
