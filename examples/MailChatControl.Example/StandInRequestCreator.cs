using System;
using System.Net;

namespace MailChatControl.Example
{
    /// <summary>
    /// The stand-in (stubs/ApiServer) speaks plain HTTP on this machine: registered for MCServer's
    /// API host, this sends its https requests as http, and App.config's default proxy takes them there.
    /// </summary>
    public class StandInRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp(new UriBuilder(uri) { Scheme = "http", Port = -1 }.Uri);
        }
    }
}
