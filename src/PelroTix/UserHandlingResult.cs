namespace PelroTix
{
    /// <summary>
    /// The answer of a server endpoint, named by the first line of the server's answer.
    /// </summary>
    public enum UserHandlingResult
    {
        /// <summary>
        /// The request succeeded. This is the default, which a measurement loaded with its filters keeps.
        /// </summary>
        OK,
        /// <summary>
        /// The credentials are right and the account has bought PelroTix Pro.
        /// </summary>
        OKProFeatures,
        /// <summary>
        /// The requested change was made.
        /// </summary>
        Success,
        /// <summary>
        /// There is no account with the given email.
        /// </summary>
        NameDoesNotExist,
        /// <summary>
        /// The password does not match the account's.
        /// </summary>
        WrongPassword,
        /// <summary>
        /// The account's data on the server can't be read.
        /// </summary>
        AccountDataCorruption,
        /// <summary>
        /// The server couldn't read the sent data.
        /// </summary>
        DataCorruption,
        /// <summary>
        /// The app couldn't read the server's answer.
        /// </summary>
        ResultCorruption,
        /// <summary>
        /// The server failed while processing the request.
        /// </summary>
        InternalServerError,
        /// <summary>
        /// The app is too old for the server.
        /// </summary>
        VersionMismatch,
        /// <summary>
        /// Too many requests were made in a short time.
        /// </summary>
        RateLimit,
        /// <summary>
        /// The account is banned.
        /// </summary>
        Ban,
        /// <summary>
        /// The server did not answer in time.
        /// </summary>
        ConnectionError
    }
}
