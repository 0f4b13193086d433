using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
namespace TransmissionWebLib7 {
    /// <summary>
    /// Client for the Transmission RPC endpoint. Every command POSTs a JSON body asynchronously and
    /// reports back only through the three events. Those events are raised on the thread that
    /// completes the request, not necessarily the caller's.
    /// </summary>
    public class WebRequests {
        #region Events
        public event EventHandler RequestCompleted;
        public event EventHandler RequestInvalidUser;
        public event EventHandler RequestError;
        #endregion

        #region Requests
        //the key to the transmission web API, and the difference between all web requests.
        //the web request is a simple JSON format, and the name and arguments tell transmission what to do.
        private const string AllData = "{\"method\":\"torrent-get\",\"arguments\":{\"fields\":[\"hashString\",\"id\",\"addedDate\",\"comment\",\"creator\",\"dateCreated\",\"isPrivate\",\"name\",\"totalSize\",\"pieceCount\",\"pieceSize\",\"downloadedEver\",\"error\",\"errorString\",\"eta\",\"haveUnchecked\",\"haveValid\",\"leftUntilDone\",\"metadataPercentComplete\",\"peersConnected\",\"peersGettingFromUs\",\"peersSendingToUs\",\"rateDownload\",\"rateUpload\",\"recheckProgress\",\"sizeWhenDone\",\"status\",\"trackerStats\",\"uploadedEver\",\"uploadRatio\",\"seedRatioLimit\",\"seedRatioMode\",\"downloadDir\",\"files\",\"fileStats\"]}}";
        /// <summary>
        /// Asks only for fields that change and must stay in step with the copy list in
        /// UpdateTorrentsFromRecentJSON. It omits files and fileStats, so a cached
        /// CombinedFileStats stays consistent with its torrent.
        /// </summary>
        private const string RecentlyActive = "{\"method\":\"torrent-get\",\"arguments\":{\"ids\":\"recently-active\",\"fields\":[\"id\",\"downloadedEver\",\"error\",\"errorString\",\"eta\",\"haveUnchecked\",\"haveValid\",\"leftUntilDone\",\"metadataPercentComplete\",\"peersConnected\",\"peersGettingFromUs\",\"peersSendingToUs\",\"rateDownload\",\"rateUpload\",\"recheckProgress\",\"sizeWhenDone\",\"status\",\"trackerStats\",\"uploadedEver\",\"uploadRatio\",\"seedRatioLimit\",\"seedRatioMode\",\"downloadDir\"]}}";
        private const string SessionInfo = "{\"method\":\"session-get\"}";
        /// <summary>
        /// SendRequest replaces $0 and $1 as plain text, so whatever is substituted must already be
        /// valid JSON at that position. For ids and file indices, that means comma-separated
        /// integers.
        /// </summary>
        private const string PauseAllTorrents = "{\"method\":\"torrent-stop\",\"arguments\":{\"ids\":[$0]}}"; //$0 = ids
        private const string StartAllTorrents = "{\"method\":\"torrent-start\",\"arguments\":{\"ids\":[$0]}}";
        /// <summary>
        /// New torrents are always added paused.
        /// </summary>
        private const string AddTorrentURL = "{\"method\":\"torrent-add\",\"arguments\":{\"paused\":true,\"filename\":\"$0\"}}";
        private const string SetFileWanted = "{\"method\":\"torrent-set\",\"arguments\":{\"ids\":[$0],\"files-wanted\":[$1]}}";
        private const string SetFileUnwanted = "{\"method\":\"torrent-set\",\"arguments\":{\"ids\":[$0],\"files-unwanted\":[$1]}}";
        private const string RemoveTorrentOnly = "{\"method\":\"torrent-remove\",\"arguments\":{\"ids\":[$0]}}";
        /// <summary>
        /// Like RemoveTorrentOnly, but the server also deletes the downloaded data.
        /// </summary>
        private const string RemoveTorrentAndDelete = "{\"method\":\"torrent-remove\",\"arguments\":{\"delete-local-data\":true,\"ids\":[$0]}}";
        #endregion

        #region Variables
        private int _port;
        private string _address;
        private string _username;
        private string _password;

        /// <summary>
        /// Public, and overwritten whenever the server answers 409 with a new id. Null or empty
        /// means the header is omitted, and the first request costs one extra round trip.
        /// </summary>
        public string _sessionId;
        private Holder _currentHolder;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionId">0 = leave blank if you don't have one</param>
        /// <param name="Hostname"></param>
        /// <param name="Port"></param>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        public WebRequests(string sessionId, string Hostname, int Port, string Username, string Password)
        {
            _address = Hostname;
            _port = Port;
            _username = Username;
            _password = Password;
            // An id obtained earlier may be passed here to skip the initial 409 exchange. It is
            // replaced automatically when the server rejects it.
            _sessionId = sessionId;
        }

        #region Commands
        /// <summary>
        /// Pause all torrents
        /// </summary>
        public void PauseAll(Data.Torrent[] torrents) {
            // A null argument raises RequestError with an empty message and sends nothing. The
            // other commands follow the same rule.
            if (torrents == null) {
                ThrowError("", _sessionId);
                return;
            }
            string ids = TorrentsToIDString(torrents);

            SendRequest(PauseAllTorrents, ids);
        }
        /// <summary>
        /// Start all torrents
        /// </summary>
        public void StartAll(Data.Torrent[] torrents) {
            if (torrents == null) {
                ThrowError("", _sessionId);
                return;
            }
            string ids = TorrentsToIDString(torrents);
            SendRequest(StartAllTorrents, ids);
        }
        /// <summary>
        /// Add a torrent with a URL. The torrent is added paused.
        /// </summary>
        public void AddTorrentByURL(string URL) {
            if (string.IsNullOrEmpty(URL)) {
                ThrowError("", _sessionId);
                return;
            }
            // The URL goes inside a JSON string, so backslashes are escaped before quotes. In the
            // reverse order, the backslash added for each quote would itself be doubled.
            SendRequest(AddTorrentURL, URL.Replace("\\", "\\\\").Replace("\"", "\\\""));
        }
        /// <summary>
        /// Pause a specific torrent
        /// </summary>
        public void PauseTorrent(Data.Torrent t) {
            if (t == null) {
                ThrowError("", _sessionId);
                return;
            }
            SendRequest(PauseAllTorrents, t.id + "");
        }
        /// <summary>
        /// Start a specific torrent
        /// </summary>
        public void StartTorrent(Data.Torrent t) {
            if (t == null) {
                ThrowError("", _sessionId);
                return;
            }
            SendRequest(StartAllTorrents, t.id + "");
        }
        /// <summary>
        /// Mark the given file as currently unwanted by the torrent.
        /// </summary>
        /// <param name="torrentId"></param>
        /// <param name="fileIndex"></param>
        public void MarkFileAsUnwanted(int torrentId, int fileIndex) {
            SendRequest(SetFileUnwanted, torrentId + "", fileIndex + "");
        }
        /// <summary>
        /// Mark the given file as currently wanted by the torrent.
        /// </summary>
        /// <param name="torrentId"></param>
        /// <param name="fileIndex"></param>
        public void MarkFileAsWanted(int torrentId, int fileIndex) {
            SendRequest(SetFileWanted, torrentId + "", fileIndex + "");
        }
        /// <summary>
        /// Mark the given files as currently unwanted by the torrent.
        /// </summary>
        /// <param name="indices"></param>
        /// <param name="torrentId"></param>
        public void MarkFilesAsUnwanted(List<int> indices, int torrentId) {
            if (indices == null) {
                ThrowError("", _sessionId);
                return;
            }
            MarkFiles(SetFileUnwanted, indices, torrentId);
        }
        /// <summary>
        /// Mark the given files as currently wanted by the torrent.
        /// </summary>
        /// <param name="indices"></param>
        /// <param name="torrentId"></param>
        public void MarkFilesAsWanted(List<int> indices, int torrentId) {
            if (indices == null) {
                ThrowError("", _sessionId);
                return;
            }
            MarkFiles(SetFileWanted, indices, torrentId);
        }

        /// <summary>
        /// Example: indices [0, 2, 5] become "0,2,5". An empty list sends an empty files array.
        /// </summary>
        public void MarkFiles(string Function, List<int> indices, int torrentId)
        {
            string delimlist = "";
            foreach (int i in indices) delimlist += i + ",";
            delimlist = delimlist.Trim().TrimEnd(',');
            SendRequest(Function, torrentId + "", delimlist ?? "");
        }

        /// <summary>
        /// Remove a torrent from the server list but don't delete the actual files.
        /// </summary>
        public void RemoveTorrent(Data.Torrent t) {
            if (t == null) {
                ThrowError("", _sessionId);
                return;
            }
            SendRequest(RemoveTorrentOnly, t.id + "");
        }
        /// <summary>
        /// Remove a torrent from the server list AND delete the local files.
        /// </summary>
        public void RemoveAndDeleteTorrent(Data.Torrent t) {
            if (t == null) {
                ThrowError("", _sessionId);
                return;
            }
            SendRequest(RemoveTorrentAndDelete, t.id + "");
        }

        /// <summary>
        /// Convert a list of torrents into a comma delimited string of ID's.
        /// </summary>
        /// <param name="torrents"></param>
        /// <returns></returns>
        private string TorrentsToIDString(Data.Torrent[] torrents) {
            // Example: torrents with ids 3 and 7 give "3,7". An empty array gives "".
            List<int> ids = (from t in torrents select t.id).ToList();
            string strIds = "";
            foreach (int s in ids) strIds += s + ",";
            strIds = strIds.Trim().TrimEnd(',');
            return strIds;
        }
        #endregion

        #region SessionSettings
        /// <summary>
        /// Save session settings using the "session-set" API call:
        /// {"method": "session-set",
        /// "arguments": { 
        ///     "peer-port": (the peer port),
        ///     "speed-limit-up": (the limit, specified after the checkbox is checked),
        ///     "speed-limit-down": (same as above but for download),
        ///     "download-dir": (specified directory),
        ///     "speed-limit-up-enabled": (checkbox),
        ///     "speed-limit-down-enabled": (same as above except download),
        ///     "encryption": (encryption mode) }
        /// }
        /// </summary>
        public void SaveTransmissionSettings(int peerPort, decimal speedLimitUp, decimal speedLimitDown, string downloadDir, bool speedLimitUpEnabled, bool speedLimitDownEnabled, string encryption) {
            // Same escaping order as AddTorrentByURL: backslashes first, then quotes.
            downloadDir = downloadDir.Replace("\\", "\\\\").Replace("\"", "\\\"");
            // bool.ToString() gives "True" or "False", which are not JSON literals, so the
            // lowercase strings are built by hand.
            string ULEnabled = "false";
            if (speedLimitUpEnabled) ULEnabled = "true";
            string DLEnabled = "false";
            if (speedLimitDownEnabled) DLEnabled = "true";

            // Decimals use the invariant culture so the separator is always '.', as JSON requires,
            // whatever the device locale.
            string function = "{\"method\":\"session-set\",\"arguments\":{\"peer-port\":" + peerPort + ",\"speed-limit-up\":" + speedLimitUp.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"speed-limit-down\":" + speedLimitDown.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"download-dir\":\"" + downloadDir + "\",\"speed-limit-up-enabled\":" + ULEnabled + ",\"speed-limit-down-enabled\":" + DLEnabled + ",\"encryption\":\"" + encryption + "\"}}";

            SendRequest(function);
        }
        #endregion

        #region Wrappers
        /// <summary>
        /// Ask for all torrents. This will update others if they are added/removed.
        /// </summary>
        public void GetAllTorrents() {
            SendRequest(AllData);
        }
        /// <summary>
        /// Get all recent updated torrents and update their stats.
        /// </summary>
        public void UpdateTorrents() {
            SendRequest(RecentlyActive);
        }
        /// <summary>
        /// Get session stats: port, size of torrents, directories, and others.
        /// </summary>
        public void GetSession() {
            SendRequest(SessionInfo);
        }
        #endregion

        #region Actual Work
        /// <summary>
        /// thows an error if the input was wrong
        /// </summary>
        private void ThrowError(string response, string sessionId) {
            // Raises RequestError without touching the network.
            if (RequestError != null) RequestError(this, new WebRequestEventArgs(response, sessionId));
        }
        /// <summary>
        /// starts off the thread by sending a request
        /// </summary>
        public void SendRequest(string Function) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + _address + ":" + _port + "/transmission/rpc"); //get the request object
            request.ContentType = "JSON"; //JSON is the data type that the web API uses

            //see if the session id is set
            if (!String.IsNullOrEmpty(_sessionId))
                request.Headers["X-Transmission-Session-Id"] = _sessionId;

            //if the user and pass is filled in, enter that data into the headers
            if (!String.IsNullOrEmpty(_username) || !String.IsNullOrEmpty(_password)) {
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password));
            }
            request.Method = "POST"; //to be the most likely to access the web api, this request should be POST
            
            //create a temp class to hold the function, and pass it on
            Holder h = new Holder();
            h.Request = request;
            h.Function = Function;

            // The body is written only once the stream is ready. The same body is reused for any
            // 409 resend.
            request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), h);
        }
        /// <summary>
        /// Replace $0 in the function with the argument.
        /// </summary>
        public void SendRequest(string Function, string Arguments) {
            // Replaces every occurrence of $0.
            SendRequest(Function.Replace("$0", Arguments));
        }
        /// <summary>
        /// Replace $0 and $1 in the function with the arguments.
        /// </summary>
        public void SendRequest(string Function, string Argument1, string Argument2) {
            // $0 is substituted first, then $1 in the result.
            SendRequest(Function.Replace("$0", Argument1).Replace("$1", Argument2));
        }
        /// <summary>
        /// Cancel current request.
        /// </summary>
        public void CancelRequest() {
            // Only the request recorded by the most recent callback can be aborted; a request
            // whose first callback has not run yet cannot be reached. Abort failures are ignored,
            // and the resulting RequestCanceled error is not reported.
            if (_currentHolder != null) {
                if (_currentHolder.Request != null) {
                    try {
                        _currentHolder.Request.Abort();
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Writes the function into the request stream, then sends off another request to get the response.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult) {
            Holder stateObj = (Holder)asynchronousResult.AsyncState;
            // Recording the holder here is what lets CancelRequest reach this request.
            _currentHolder = stateObj;
            HttpWebRequest request = stateObj.Request;
            Stream postStream = null;

            try {
                postStream = request.EndGetRequestStream(asynchronousResult);
            }
            catch (Exception e) {
                if (RequestError != null) RequestError(this, new WebRequestEventArgs(e.Message, _sessionId));
                return;
            }

            //Start the asynchronous operation to get the response
            byte[] byteArray = Encoding.UTF8.GetBytes(stateObj.Function);
            postStream.Write(byteArray, 0, byteArray.Length);
            // The stream must be closed before BeginGetResponse so the request body is complete.
            postStream.Close();
            request.BeginGetResponse(new AsyncCallback(GetResponseCallback), stateObj);
        }
        /// <summary>
        /// This is the actual function that handles the response of the web API.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult) {
            Holder stateObj = (Holder)asynchronousResult.AsyncState;
            _currentHolder = stateObj;
            HttpWebRequest request = stateObj.Request;
            HttpWebResponse myResponse = null;

            try {
                // EndGetResponse throws WebException for non-success statuses. When a response
                // exists, it is taken from the exception.
                myResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
            }
            catch (WebException we) {
                myResponse = (HttpWebResponse)we.Response;

                // No response means a network failure or an abort. Aborts from CancelRequest stay
                // silent.
                if (myResponse == null) {
                    if (we.Status != WebExceptionStatus.RequestCanceled && RequestError != null) RequestError(this, new WebRequestEventArgs(we.Message, _sessionId));
                    return;
                }

                // A 409 carries a fresh session id in the header. It is stored and the same body
                // resent, so the caller sees only the final outcome.
                if (myResponse.StatusCode == HttpStatusCode.Conflict) {
                    _sessionId = myResponse.Headers["X-Transmission-Session-Id"];
                    SendRequest(stateObj.Function);
                    myResponse.Dispose();
                    return;
                }
                else if (myResponse.StatusCode == HttpStatusCode.Unauthorized || myResponse.StatusCode == HttpStatusCode.Forbidden) {
                    // Bad credentials are reported separately, with null event args.
                    if (RequestInvalidUser != null) RequestInvalidUser(this, null);
                    myResponse.Dispose();
                    return;
                }
                else {
                    if (RequestError != null) RequestError(this, new WebRequestEventArgs(we.Message, _sessionId));
                    myResponse.Dispose();
                    return;
                }
            }

            try {
                using (Stream streamResponse = myResponse.GetResponseStream())
                using (StreamReader streamRead = new StreamReader(streamResponse)) {
                    #region Read and Parse Response
                    string responseString = streamRead.ReadToEnd();

                    // An empty body is treated as an error only when RequestError has a listener.
                    // Otherwise it reaches RequestCompleted as an empty string.
                    if (String.IsNullOrEmpty(responseString) && RequestError != null) {
                        RequestError(this, new WebRequestEventArgs("", _sessionId));
                        myResponse.Dispose();
                        return;
                    }
                    else if (RequestCompleted != null) {
                        // The event args carry the current session id, which can be handed to the
                        // constructor of a later instance.
                        RequestCompleted(this, new WebRequestEventArgs(responseString, _sessionId));
                        myResponse.Dispose();
                        return;
                    }
                    #endregion
                }
            }
            catch (Exception e) {
                if (RequestError != null) RequestError(this, new WebRequestEventArgs(e.Message, _sessionId));
                myResponse.Dispose();
            }
        }

        #endregion

        #region Convenience
        /// <summary>
        /// A holding class to pass info from a request.
        /// </summary>
        private class Holder {
            public HttpWebRequest Request {
                get;
                set;
            }
            public string Function {
                get;
                set;
            }
        }
        #endregion
    }
}
