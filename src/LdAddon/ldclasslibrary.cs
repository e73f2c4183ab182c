namespace LdAddon
{
    /// <summary>
    /// The add-on session object that the front end passes beside Ldcommon.ldclasslibrary; the
    /// reports use none of its members.
    /// </summary>
    public class ldclasslibrary
    {
    }
}
