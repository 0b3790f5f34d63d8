/*
 * Sends JSON requests to one API base URL and hands the decoded replies to callbacks, using MEC
 * coroutines that drive UnityWebRequest. Public Post wraps a body in NetReq and stamps the shared
 * ReqHeader with the current device, user and network data. It then serializes with settings that
 * drop nulls and defaults and write longs as strings, and starts the coroutine that sends the
 * bytes and calls either the result or the error callback. UploadFile sends a multipart form with
 * a file instead. CourseGetBehaviac chains a course fetch and a level fetch behind one loading
 * view, and uses a request counter to drop stale replies. Init must run before any request,
 * because it creates the header, the settings and the helper objects.
 */
using LightKit.UI;
using System;
using MEC;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.UI;
using System.Text;
using DaldeZo.VelsaTec.Model;
using System.Collections.Generic;
using DaldeZo.VelsaTec.Constant;
using System.Collections;
using System.IO;

namespace DaldeZo.VelsaTec.Net
{
    public class NetManager : Singleton<NetManager>
    {
        public class HttpHeader
        {
            internal string Key;
            internal string Value;

            public HttpHeader(string key, string value)
            {
                Key = key;
                Value = value;
            }
        }

        public CourseGetBehaviac CourseGet;

        /// <summary>
        /// Holds one course lookup at a time: the ids and callbacks from the latest GetInfo call,
        /// which the response handlers read later.
        /// </summary>
        public class CourseGetBehaviac
        {
            private long _courseId;
            private long _unitId;
            private string _unitTag;
            private Action<NetRet<CourseInfo>> _courseInfoAct;
            private Action<NetRet<CourseLevelStatus>> _courseLevelStatusAct;
            /// <summary>
            /// Every new chain bumps this counter. Each response lambda captured the value at send
            /// time and is ignored once it no longer matches. For example, a first call sends id 1;
            /// a second call before the reply sets it to 2, so the reply for 1 is dropped.
            /// </summary>
            private int _requestId;

            /// <summary>
            /// Shorthand for a whole-course lookup: a unitId of 0 means no unit filter is added.
            /// </summary>
            public void GetInfo(long courseId, Action<NetRet<CourseInfo>> courseInfoAct, Action<NetRet<CourseLevelStatus>> courseLevelStatusAct)
            {
                GetInfo(courseId, 0, courseInfoAct, courseLevelStatusAct);
            }

            /// <summary>
            /// Calling again before the chain finishes drops the earlier callbacks. Responses that
            /// arrive late for the earlier request are dropped too.
            /// </summary>
            public void GetInfo(long courseId, long unitId, Action<NetRet<CourseInfo>> courseInfoAct, Action<NetRet<CourseLevelStatus>> courseLevelStatusAct)
            {
                Release();

                _courseId = courseId;
                _unitId = unitId;
                _unitTag = null;
                _courseInfoAct = courseInfoAct;
                _courseLevelStatusAct = courseLevelStatusAct;

                GetInfo(_courseId, unitId);
            }

            /// <summary>
            /// Looks up a unit by tag instead of id; unitId is reset to 0 so the request carries
            /// only the tag.
            /// </summary>
            public void GetInfo(long courseId, string unitTag, Action<NetRet<CourseInfo>> courseInfoAct, Action<NetRet<CourseLevelStatus>> courseLevelStatusAct)
            {
                Release();

                _courseId = courseId;
                _unitId = 0;
                _unitTag = unitTag;
                _courseInfoAct = courseInfoAct;
                _courseLevelStatusAct = courseLevelStatusAct;

                GetInfo(_courseId, 0, unitTag);
            }

            /// <summary>
            /// The loading view shown here is hidden when the chain ends, on success or failure. If
            /// no level callback was given, it stays up.
            /// </summary>
            private void GetInfo(long courseId, long unitId = 0, string unitTag = null)
            {
                UIManager.Show<HMView_CycleLoading>();

                CourseInfo courseReq = new CourseInfo();
                courseReq.courseId = courseId;
                // A units list with a single entry is sent only when the unit id is above 0 or the
                // tag is non-empty; otherwise the body names just the course.
                if (unitId > 0 || !string.IsNullOrEmpty(unitTag))
                {
                    courseReq.units = new List<UnitInfo>();
                    UnitInfo unit = new UnitInfo();
                    unit.unitId = unitId;
                    unit.unitTag = unitTag;
                    courseReq.units.Add(unit);
                }
                var reqInfo = new NetReq<CourseInfo>(courseReq);
                // The pre-increment gives this chain a new id, and the lambdas below compare it
                // with the field when the reply arrives.
                int requestId = ++_requestId;

                Singleton<NetManager>.Instance.Post<CourseInfo, CourseInfo>(NetCommand.GetCourse, reqInfo, info => { if (requestId == _requestId) OnGetCourseInfo(info); }, err => { if (requestId == _requestId) OnNetErr(err); });
            }

            private void OnGetCourseInfo(NetRet<CourseInfo> info)
            {
                // On success the info callback runs first. The level request is then built from
                // the stored fields, so it names the same course and unit.
                if (info.Success())
                {
                    _courseInfoAct?.Invoke(info);

                    if (_courseLevelStatusAct != null)
                    {
                        CourseInfo courseReq = new CourseInfo();
                        courseReq.courseId = _courseId;
                        if (_unitId > 0 || !string.IsNullOrEmpty(_unitTag))
                        {
                            courseReq.units = new List<UnitInfo>();
                            UnitInfo unit = new UnitInfo();
                            unit.unitId = _unitId;
                            unit.unitTag = _unitTag;
                            courseReq.units.Add(unit);
                        }
                        var courseLevelReq = new NetReq<CourseInfo>(courseReq);
                        // Reuses the chain's current id without incrementing, so a newer GetInfo
                        // call also makes this level reply stale.
                        int requestId = _requestId;

                        Singleton<NetManager>.Instance.Post<CourseInfo, CourseLevelStatus>(NetCommand.GetCourseLevel, courseLevelReq, level => { if (requestId == _requestId) OnGetCourseLevelStatus(level); }, err => { if (requestId == _requestId) OnNetErr(err); });
                    }
                }
                else
                {
                    // A failed course step ends the chain: the view is hidden and the info
                    // callback still receives the failed result, so the caller can read its code
                    // and message.
                    UIManager.Hide<HMView_CycleLoading>();
                    _courseInfoAct?.Invoke(info);
                    Release();
                }
            }

            private void OnGetCourseLevelStatus(NetRet<CourseLevelStatus> info)
            {
                if (info.Success())
                {
                    UIManager.Hide<HMView_CycleLoading>();

                    _courseLevelStatusAct?.Invoke(info);

                    // Only a successful level result is cached in DataManager, and only after the
                    // caller's callback has run.
                    Singleton<DataManager>.Instance.CourseLevel = info.data;
                }
                else
                {
                    UIManager.Hide<HMView_CycleLoading>();
                    _courseLevelStatusAct?.Invoke(info);
                }
                Release();
            }

            /// <summary>
            /// Transport errors reach neither callback; the caller only sees the loading view
            /// close.
            /// </summary>
            private void OnNetErr(NetErr err)
            {
                UIManager.Hide<HMView_CycleLoading>();
                Release();
            }

            /// <summary>
            /// Clears only the callbacks; the ids and _requestId stay, so stale replies are still
            /// filtered after a release.
            /// </summary>
            private void Release()
            {
                _courseLevelStatusAct = null;
                _courseInfoAct = null;
            }
        }

        public class EmptyBody
        {
        }

        /// <summary>
        /// Sent as the VelsaTec-Token header. Each Post overwrites it from UserInfo, or sets it to
        /// null when there is no user.
        /// </summary>
        private string token;

        /// <summary>
        /// When non-null, this is added as an extra HTTP header to both posts and uploads; Init
        /// sets it to null.
        /// </summary>
        private HttpHeader header;

        /// <summary>
        /// One header object shared by every request and refilled in Post. Each request is
        /// serialized before Post returns, so a later Post does not change bytes already produced.
        /// </summary>
        private ReqHeader reqHeader;

        /// <summary>
        /// Shared envelope for commands without a body; NullValueHandling.Ignore leaves its null
        /// body out of the JSON.
        /// </summary>
        private NetReq<EmptyBody> emptyBody;

        private JsonSerializerSettings jsonSettings;

        public override void Init()
        {
            CourseGet = new CourseGetBehaviac();
            emptyBody = new NetReq<EmptyBody>();
            header = null;
            reqHeader = new ReqHeader();
            reqHeader.appVerId = AppConfig.AppVersionId;
            reqHeader.channelId = AppConfig.ChannelId;
            // Each Init creates a new session id, which is sent in every request header and upload
            // form.
            reqHeader.sessionId = Guid.NewGuid().ToString();
            reqHeader.appVersion = Application.version + "." + AppConfig.BuildNumber;
            jsonSettings = new JsonSerializerSettings();
            // Fields at their default value are dropped, so zero ids such as a userId of 0 are
            // left out of the request JSON.
            jsonSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            // Longs are written as JSON strings, so a userId of 123 becomes "123"; reading longs
            // is left to the serializer.
            jsonSettings.Converters.Add(new JsonCustomLongConverter());
        }

        private string GetUrl()
        {
            return "https://prod-api.example/api/v1/";
        }

        public void SetToken(string token)
        {
            this.token = token;
        }

        /// <summary>
        /// Events whose target DataManager reports as not needing upload are logged and then
        /// dropped. All others are posted with no result or error callback.
        /// </summary>
        public void PostTrackEvent(TrackEventInfo info)
        {
            Log.Error($"{info.target}=={info.type}=={info.detail}=={info.time}");
            if (!Singleton<DataManager>.Instance.TrackInfoData.IsNeedUpload(info.target))
            {
                return ;
            }
            
            var reqInfo = new NetReq<TrackEventInfo>(info);
            Singleton<NetManager>.Instance.Post<TrackEventInfo, EmptyBody>(NetCommand.TrackEvent, reqInfo, null);
        }

        public void Logout()
        {
            Singleton<NetManager>.Instance.Post<EmptyBody, EmptyBody>(NetCommand.Logout, emptyBody, null);
        }

        /// <summary>
        /// Variant for commands with no request body; it reuses the shared empty envelope.
        /// </summary>
        public void Post<T>(string cmd, Action<NetRet<T>> call, Action<NetErr> errCall = null)
        {
            Post(cmd, emptyBody, call, errCall);
        }

        public void Post<R, T>(string cmd, NetReq<R> req, Action<NetRet<T>> call, Action<NetErr> errCall = null)
        {
            var info = Singleton<DataManager>.Instance.DeviceInfo;
            // Device fields are filled only when DeviceInfo exists; otherwise the values from the
            // previous Post stay in the shared header.
            if (null != info)
            {
                reqHeader.deviceId = info.deviceId;
                // The enum member names become the sent strings; an undefined number prints as its
                // digits.
                reqHeader.deviceType = ((DeviceTypeEnum)info.deviceType).ToString();
                reqHeader.platform = ((PlatformTypeEnum)info.platformType).ToString();
                reqHeader.brand = info.brand;
                reqHeader.model = info.model;
                reqHeader.osVersion = info.osVersion;
            }

            reqHeader.networkType = getNetworkType();

            var user = Singleton<DataManager>.Instance.UserInfo;
            // With no user, the ids drop to 0 and the token to null. The token header then goes
            // out empty and the ids are omitted from the JSON.
            if (null != user)
            {
                if(null != user.curStudentInfo)
                {
                    reqHeader.studentId = user.curStudentInfo.studentId;
                }
                else
                {
                    reqHeader.studentId = 0;
                }
                reqHeader.userId = user.userId;
                token = user.token;
            }
            else
            {
                reqHeader.userId = 0;
                token = null;
                reqHeader.studentId = 0;
            }

            req.header = reqHeader;
            string data = JsonConvert.SerializeObject(req, jsonSettings);

            Log.Print($"NetReq: cmd={cmd}, data={data}");
            var sendData = Encoding.UTF8.GetBytes(data);

            // The HTTP work runs in an MEC coroutine, so Post returns before any reply and the
            // callbacks run later.
            Timing.RunCoroutine(Post(cmd, sendData, call, errCall));
        }

        /// <summary>
        /// Sends the raw UTF-8 JSON and routes the outcome. Transport errors and HTTP status codes
        /// of 400 and above go to errCall, and a 200 with a non-empty body is decoded and passed to
        /// call. Any other status, or an empty 200 body, reaches neither callback.
        /// </summary>
        IEnumerator<float> Post<T>(string cmd, byte[] dataByte, Action<NetRet<T>> call, Action<NetErr> errCall)
        {
            using (var www = new UnityWebRequest(GetUrl() + cmd, UnityWebRequest.kHttpVerbPOST))
            {
                www.timeout = AppConfig.Timeout;

                www.uploadHandler = new UploadHandlerRaw(dataByte) ;
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("User-Agent", "VelsaTecMetronomeApp-Android");
                // A null token is sent as an empty header value.
                www.SetRequestHeader("VelsaTec-Token", token ?? "");
                www.SetRequestHeader("Content-Type", "application/json");
                if (null != header)
                {
                    www.SetRequestHeader(header.Key, header.Value);
                }
                
                yield return Timing.WaitUntilDone(www.SendWebRequest());

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError($"NetErr: cmd={cmd}, error={www.error}");

                    if (null != errCall)
                    {
                        NetErr error = new NetErr();
                        error.cmd = cmd;
                        error.error = www.error;
                        error.isNetworkError = www.isNetworkError;
                        error.isHttpError = www.isHttpError;
                        errCall(error);
                    }
                }
                else if (www.responseCode == 200)
                {
                    var retJson = www.downloadHandler.text;
                    if (string.IsNullOrEmpty(retJson))
                    {
                        yield break;
                    }

                    Log.Print($"NetRet: cmd={cmd}, data={retJson}");
                    // Decoded with the default Json.NET settings, not jsonSettings.
                    var netRet = JsonConvert.DeserializeObject<NetRet<T>>(retJson);
                    if (null != call)
                    {
                        call(netRet);
                    }
                }
            }
        }


       
        /// <summary>
        /// Starts a multipart upload of a local file. Unlike Post, it sends no token header;
        /// identity travels as form fields.
        /// </summary>
        public void UploadFile<T>(string cmd, string filePath, Action<NetRet<T>> call, Action<NetErr> errCall = null)
        {
            Timing.RunCoroutine(Upload(cmd, filePath, call, errCall));
        }

        IEnumerator<float> Upload<T>(string cmd, string filePath, Action<NetRet<T>> call, Action<NetErr> errCall)
        {
            // The user and device data below are read after this first yield, not at the moment
            // UploadFile was called.
            yield return 2f;

            var deviceInfo = Singleton<DataManager>.Instance.DeviceInfo;
            var userInfo = Singleton<DataManager>.Instance.UserInfo;

            WWWForm form = new WWWForm();
            form.AddField("sessionId", reqHeader.sessionId);
            // Requires a current user with a selected student, plus device info; if any of these
            // is null, these lines throw.
            form.AddField("studentId", userInfo.curStudentInfo.studentId.ToString());
            form.AddField("userId", userInfo.userId.ToString());
            form.AddField("deviceId", deviceInfo.deviceId.ToString());
            form.AddField("appVerId", AppConfig.AppVersionId.ToString());
            form.AddField("channelId", AppConfig.ChannelId.ToString());

            byte[] bytes = null;
            ReadFile(filePath, out bytes);
            // The whole file is held in memory and attached under the field "file", using its bare
            // file name.
            form.AddBinaryData("file", bytes, Path.GetFileName(filePath));

            // UnityWebRequest.Post builds the multipart body and its Content-Type from the form.
            using (var www = UnityWebRequest.Post(GetUrl() + cmd, form))
            {
                www.timeout = AppConfig.Timeout;
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("User-Agent", "VelsaTecApp-Android");
                if (null != header)
                {
                    www.SetRequestHeader(header.Key, header.Value);
                }
                
                yield return Timing.WaitUntilDone(www.SendWebRequest());

                // Results are handled as in the JSON post: errors go to errCall, and a non-empty
                // 200 body is decoded into NetRet<T>.
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError($"NetErr: cmd={cmd}, error={www.error}");

                    if (null != errCall)
                    {
                        NetErr error = new NetErr();
                        error.cmd = cmd;
                        error.error = www.error;
                        error.isNetworkError = www.isNetworkError;
                        error.isHttpError = www.isHttpError;
                        errCall(error);
                    }
                }
                else if (www.responseCode == 200)
                {
                    var retJson = www.downloadHandler.text;
                    if (string.IsNullOrEmpty(retJson))
                    {
                        yield break;
                    }

                    Log.Print($"NetRet: cmd={cmd}, data={retJson}");
                    var netRet = JsonConvert.DeserializeObject<NetRet<T>>(retJson);
                    if (null != call)
                    {
                        call(netRet);
                    }
                }
            }
        }

        /// <summary>
        /// Opens an existing file (FileMode.Open throws if it is absent) and reads it with one Read
        /// call. Returns true only if that call filled all Length bytes; the length is cast to int.
        /// </summary>
        public static bool ReadFile(string filePath, out byte[] bytes)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                bool result = false;
                bytes = null;

                if (null != fs)
                {
                    int length = (int)fs.Length;
                    bytes = new byte[length];
                    result = fs.Read(bytes, 0, length) == length;
                }

                return result;
            }
        }

        /// <summary>
        /// Maps Unity's reachability value to the networkType string sent in every request header.
        /// </summary>
        public static string getNetworkType()
        {
            if (NetworkReachability.ReachableViaCarrierDataNetwork == Application.internetReachability)
            {
                return "MOBILE";
            }
            else if (NetworkReachability.ReachableViaLocalAreaNetwork == Application.internetReachability)
            {
                return "WIFI";
            }
            else if (NetworkReachability.NotReachable == Application.internetReachability)
            {
                return "NONETWORK";
            }
            else
            {
                return "UNKNOWN";
            }
        }
    }
}
