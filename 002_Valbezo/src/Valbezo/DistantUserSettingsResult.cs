namespace Valbezo
{
    /// <summary>
    /// Contain all information of the return of an asynchronous function call.
    /// </summary>
    public class DistantUserSettingsResult
    {
        /// <summary>
        /// The save and the token are optional. The conflict path sets them after the object is
        /// built.
        /// </summary>
        internal DistantUserSettingsResult(EUserSettingsResult r, UserSettings save = null, string token = null) { this.result = r; this.distantSave = save; this.resultToken = token; }


        public EUserSettingsResult result { get; internal set; }
        public UserSettings distantSave { get; internal set; }
        public string resultToken { get; internal set; } //can be pass in save method, this is the only way, with IsConflicted to resolve the save.
    }
}
