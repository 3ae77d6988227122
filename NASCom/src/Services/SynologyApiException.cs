/*
 * An InvalidOperationException subtype that carries a string code besides its message.
 */
namespace NASCom.Services;

public sealed class SynologyApiException:InvalidOperationException
{
    public string Code{get;}
    public SynologyApiException(string message,string code):base(message)=>Code=code;
}
