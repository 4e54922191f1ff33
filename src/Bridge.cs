/*
 * Builds one set of shared objects, loads Dentrix and hands each input line to a single dispatcher
 * until the input ends. One RequestBudget is given to both the session, whose connection factory
 * passes it to each ODBC connection, and the dispatcher. One FrameWriter is given to both
 * RegisterMethod and the dispatcher, so passphrase progress frames reach the same output as
 * replies. The session outlives the whole loop and is disposed only after input ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Documents;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Methods;
using Weldato.Dentrix.Core.Notes;
using Weldato.Dentrix.Core.Patients;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core
{
    /// The bridge's start: loads Dentrix, joins every part, and serves
    /// request lines from input until it ends.
    internal static class Bridge
    {
        /// How long one request may take.
        private static readonly TimeSpan RequestAllowance = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Returns 0 once input ends; anything thrown while reading credentials or loading Dentrix
        /// leaves Run without a return value.
        /// </summary>
        internal static int Run(
            IDentrixMachine machine,
            IDentrixApi api,
            IPassphraseDialog dialog,
            TextReader input,
            TextWriter output,
            TextWriter logOutput)
        {
            var log = new BridgeLog(logOutput);
            var frames = new FrameWriter(output);
            // The budget object is created once and reused for every request rather than built per
            // line.
            var budget = new RequestBudget(RequestAllowance);
            // Credentials are read before Dentrix loads, so the key file path is fixed for the
            // whole run.
            DentrixCredentials credentials = ReadCredentials();
            DentrixInstall install = DentrixLoader.Load(machine, api, log);
            // The session gets a factory, not a connection, so it can open a new
            // OdbcPracticeConnection from the text it passes and the shared budget whenever it
            // needs one.
            using (var session = new DentrixSession(
                install,
                api,
                (text, requestBudget) => new OdbcPracticeConnection(text, requestBudget),
                credentials,
                log,
                budget))
            {
                // On .NET Core, Encoding.GetEncoding cannot return Windows code pages until this
                // provider is registered, so this must come before the next line.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // Uses the current culture's ANSI code page, for example Windows-1252 for a
                // Western European culture, to match the text Dentrix stores.
                var ansi = new AnsiText(Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage));
                // The folder sits under the user's temp path and is created by each write, not
                // here.
                var folder = new TempDocumentFolder(Path.Combine(Path.GetTempPath(), "Weldato.Dentrix"));
                // Every method shares the one session.
                var dispatcher = new Dispatcher(
                    new IBridgeMethod[]
                    {
                        new RegisterMethod(session, machine, dialog, frames, log, credentials.KeyFilePath),
                        new GetPracticeInfoMethod(session),
                        new GetActivePatientMethod(session, new ActivePatientResolver(session, machine)),
                        new ListDocumentTypesMethod(session),
                        new FindDocumentsMethod(session),
                        new AddClinicalNoteMethod(session, new NoteText(ansi), log),
                        new ImportDocumentMethod(session, folder, ansi, log),
                        new RefreshChartMethod(session),
                    },
                    frames,
                    budget,
                    log);
                string line;
                // ReadLine returns null only at end of input; an empty line is still passed to
                // Serve.
                while ((line = input.ReadLine()) != null)
                {
                    dispatcher.Serve(line);
                }
            }

            return 0;
        }

        /// From the WELDATO_DENTRIX_* settings; the key file defaults to
        /// the user id's .dtxkey beside the program.
        private static DentrixCredentials ReadCredentials()
        {
            // A missing user id or password becomes an empty string rather than null.
            string userId = Environment.GetEnvironmentVariable("WELDATO_DENTRIX_USER_ID") ?? string.Empty;
            string password = Environment.GetEnvironmentVariable("WELDATO_DENTRIX_PASSWORD") ?? string.Empty;
            // Both null and an empty value fall back to the default; with user id "ops" the key
            // file is "ops.dtxkey" in AppContext.BaseDirectory, and with no user id it is
            // ".dtxkey" there.
            string keyFile = Environment.GetEnvironmentVariable("WELDATO_DENTRIX_KEY_FILE");
            return new DentrixCredentials(
                userId,
                password,
                string.IsNullOrEmpty(keyFile)
                    ? Path.Combine(AppContext.BaseDirectory, userId + ".dtxkey")
                    : keyFile);
        }
    }
}
