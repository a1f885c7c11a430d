/*
 * Whether a web request needs a login, may use one, or needs none.
 */
namespace RalreRel.WebRequest 
{ 
    public enum EAuthentificationType
    {
        NoAuthentificationRequired,
        LoginNeeded,
        LoginPossible
    }
}
