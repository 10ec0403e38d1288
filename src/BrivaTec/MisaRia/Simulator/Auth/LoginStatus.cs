/*
 * Success and Denied come from the server's status field, and the two error values come from
 * transport or body failures.
 */
namespace BrivaTec.MisaRia.Simulator.Auth
{
    public enum LoginStatus
    {
        Success,
        Denied,
        NetworkError,
        ParseError
    }
}
