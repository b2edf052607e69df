namespace MekmError {
    /// <summary>
    /// The kind of a reported error; it gives the short prefix of the report's message.
    /// </summary>
    public enum ApiErrorTypes {
        ErrorBox,
        Error,
        DriverError,
        CriticalError,
        DriverCriticalError,
        GlobalCriticalError,
        ErrorInError,
    }

    /// <summary>
    /// Whose code the error comes from; unknown is sent as an empty text.
    /// </summary>
    public enum SourceCompanyTypes {
        unknown = 0,
        TALBENOR,
        OBRELIA,
    }
}
