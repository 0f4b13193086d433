/*
 * Event data that pairs a request's result text with a session ID, both supplied through the
 * constructor.
 */
using System;
namespace TransmissionWebLib7 {
    public class WebRequestEventArgs :EventArgs {
        public string Result {
            get;
            set;
        }
        public string SessionID {
            get;
            set;
        }
        /// <summary>
        /// The parameters share the properties' names, so the this. prefix is needed to assign the
        /// properties instead of the parameters.
        /// </summary>
        public WebRequestEventArgs(string Result, string SessionID) {
            this.Result = Result;
            this.SessionID = SessionID;
        }
    }
}
