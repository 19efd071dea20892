/*
 * Web client that copies its Timeout, in milliseconds and 3000 by default, onto every request it
 * creates.
 */
using System;
using System.Net;

namespace Obratia
{
    //Add Timeout Functionality to all connections
    public class TimedWebClient : WebClient
    {
        public TimedWebClient()
        {
            this.Timeout = 3000;
        }
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }
}
