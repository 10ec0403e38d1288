namespace BrivaTec.Framework.LearningManagementSystemConnection
{
    /// <summary>
    /// HTTP methods of the LMS REST API requests.
    /// </summary>
    public enum RequestMethod
    {
        /// <summary>
        /// The names are sent as the HTTP method through ToString, so they must match the verbs in
        /// upper case.
        /// </summary>
        GET,
        POST,
        PATCH
    }
}
