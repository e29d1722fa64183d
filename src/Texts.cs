/*
 * Holds the app's Norwegian user-facing text as constants, covering dialogs, network errors,
 * downloads, login and handbook management. Because they are const, the values are inlined into
 * callers at compile time, so other assemblies need rebuilding after a change.
 */
namespace SolriLia.Apps
{
    public static class Texts
    {
        public const string Cancel = "Avbryt";
        public const string Close = "Lukk";
        public const string TryAgain = "Prøv igjen";

        public const string NetworkErrorTitle = "Nettverksfeil";
        public const string NetworkErrorDescription = "Fikk ikke kontakt med server";

        /// <summary>
        /// One placeholder for string.Format: formatting with "rapport.pdf" yields the
        /// download-started message naming that file.
        /// </summary>
        public const string DownloadStartedFormat = "Laster ned {0}";

        public const string Login = "Logg inn";
        public const string Add = "Legg til";
        public const string Edit = "Endre instillinger";
        public const string LoginError = "Ugyldig URL, brukernavn eller passord";

        public const string Save = "Lagre";
        /// <summary>
        /// Label for removing a handbook from the app; the confirmation text and Yes/No answers
        /// follow.
        /// </summary>
        public const string Delete = "Glem håndbok";
        public const string DeleteAreYouSure = "Er du sikker på at du vil fjerne håndboken fra appen?";
        public const string Yes = "Ja";
        public const string No = "Nei";
        public const string UserName = "Brukernavn";
        public const string Password = "Passord";
        public const string UserNameAndPassword = "Brukernavn og passord";
        public const string InsertUrl = "Legg inn URL";
        public const string LoginValidationError = "URL, brukernavn og passord må fylles ut";
        public const string ChooseHandbook = "Velg håndbok";
        public const string PlusAddMore = "+ Legg til";

        /// <summary>
        /// Lines are joined with \n; the text explains that the company code is the part of the URL
        /// after handbok/ and shows an example.
        /// </summary>
        public const string LoginUrlHelp = 
			"Lim inn hele webadressen (url) eller skriv inn bedriftskoden i feltet som du får av den som opprettet håndboken.\n" +
			"\n" +
			"Bedriftskoden er den delen av url som kommer etter handbok/\n" +
			"\n" + 
			"Hvis url er\n" +
			"https://portal.example/handbok/eksempel\n" +
			"så er bedriftskoden eksempel";

        public const string LoginUserNamePaswordHelp =
            "Passord og brukernavn får du hos den som opprettet håndboken i virksomheten";

        public const string DownloadPermissionMissing =
            "Appen har ikke rettigheter til å laste ned filer. Kan ikke laste ned filen.";
    }
}
