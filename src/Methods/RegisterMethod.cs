using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class RegisterResult
{
    public RegisterResult(bool alreadyRegistered) { AlreadyRegistered = alreadyRegistered; }
    public bool AlreadyRegistered { get; private set; }
}

/// <summary>
/// Registers the bridge's user with Dentrix from its key file. Dentrix may ask the operator for
/// the key's passphrase meanwhile, which the watcher reports as progress.
/// </summary>
internal sealed class RegisterMethod : IBridgeMethod
{
    // RegisterUser's return values: 0 registered, 1 the operator cancelled the dialog.
    private const int Registered = 0;
    private const int Cancelled = 1;

    private readonly DentrixSession session;
    private readonly IDentrixMachine machine;
    private readonly IPassphraseDialog dialog;
    private readonly FrameWriter frames;
    private readonly BridgeLog log;
    private readonly string keyFilePath;

    public RegisterMethod(DentrixSession session, IDentrixMachine machine, IPassphraseDialog dialog,
        FrameWriter frames, BridgeLog log, string keyFilePath)
    {
        this.session = session;
        this.machine = machine;
        this.dialog = dialog;
        this.frames = frames;
        this.log = log;
        this.keyFilePath = keyFilePath;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.Register; }
    }

    /// <summary>
    /// Dentrix answers 5 to a registration without administrator rights, so that is refused
    /// before the call.
    /// </summary>
    public object Invoke(RequestParams parameters)
    {
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        if (session.IsRegistered()) return new RegisterResult(true);
        if (!machine.IsElevated()) throw new BridgeException(ErrorCode.ElevationRequired);
        int result;
        using (new PassphraseDialogWatcher(dialog, frames, log))
            result = session.Api.RegisterUser(keyFilePath);
        if (result == Cancelled) throw session.Declined(DentrixFunction.RegisterUser,
            result, ErrorCode.RegistrationDeclined);
        if (result != Registered) throw session.Failure(DentrixFunction.RegisterUser,
            result, ErrorCode.DentrixCallFailed);
        // The connection string changes with the registration, so the session starts over.
        session.Restart();
        if (!session.IsRegistered()) throw new BridgeException(ErrorCode.NotRegistered);
        return new RegisterResult(false);
    }
}
