// Stand-in of the app's backend server: the commands the app posts and the in-memory state they keep.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Backend
{
    public sealed partial class BackendServer
    {
        private const int Guest = 1;
        private const int Member = 2;
        private const int Completed = 4;
        private const int Incomplete = 3;
        private const int Locked = 2;
        private const float FullStars = 3f;

        private sealed class User
        {
            public long UserId;
            public string UserName;
            public string Phone;
            public int UserType;
            public long ChannelId;
            public int TimbreId;
            public JsonObject Preference;
            public readonly List<JsonObject> Students = new List<JsonObject>();
        }

        private sealed class Progress
        {
            public readonly HashSet<long> Completed = new HashSet<long>();
            public readonly Dictionary<long, float> Stars = new Dictionary<long, float>();
        }

        private readonly Dictionary<long, User> users = new Dictionary<long, User>();
        private readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
        private readonly Dictionary<long, JsonObject> devices = new Dictionary<long, JsonObject>();
        private readonly Dictionary<string, string> smsCodes = new Dictionary<string, string>();
        private readonly Dictionary<string, Progress> progress = new Dictionary<string, Progress>();
        private readonly List<JsonObject> activityLogs = new List<JsonObject>();
        private readonly List<JsonObject> creations = new List<JsonObject>();
        private readonly Dictionary<long, long> sectionOfActivity = new Dictionary<long, long>();
        private readonly Dictionary<long, long> courseOfSection = new Dictionary<long, long>();
        private readonly Random random = new Random();
        private JsonArray courses;
        private JsonArray recommends;
        private JsonArray teachers;
        private JsonArray payments;
        private long nextId = 10000;

        /// <summary>The SMS code issued for phone and not used yet, or null.</summary>
        public string LastSmsCode(string phone)
        {
            lock (gate)
            {
                return phone != null && smsCodes.TryGetValue(phone, out string code) ? code : null;
            }
        }

        private void LoadData(string path)
        {
            JsonObject root = JsonNode.Parse(File.ReadAllText(path), null, ReadOptions).AsObject();
            courses = Children(root, "courses");
            recommends = Children(root, "recommends");
            teachers = Children(root, "teachers");
            payments = Children(root, "payments");
            foreach (JsonObject course in courses.Cast<JsonObject>())
            {
                long courseId = Long(course, "courseId");
                JsonArray units = Children(course, "units");
                for (int u = 0; u < units.Count; u++)
                {
                    units[u]["seqInCourse"] ??= u + 1;
                    JsonArray lessons = Children(units[u].AsObject(), "lessons");
                    for (int l = 0; l < lessons.Count; l++)
                    {
                        lessons[l]["courseId"] = courseId;
                        lessons[l]["seqInUnit"] ??= l + 1;
                        JsonArray sections = Children(lessons[l].AsObject(), "sections");
                        for (int s = 0; s < sections.Count; s++)
                        {
                            long sectionId = Long(sections[s], "sectionId");
                            sections[s]["courseId"] = courseId;
                            sections[s]["seqInLesson"] ??= s + 1;
                            courseOfSection[sectionId] = courseId;
                            JsonArray activities = Children(sections[s].AsObject(), "activities");
                            for (int a = 0; a < activities.Count; a++)
                            {
                                activities[a]["courseId"] = courseId;
                                activities[a]["seqInSection"] ??= a + 1;
                                sectionOfActivity[Long(activities[a], "activityId")] = sectionId;
                            }
                        }
                    }
                }
            }
        }

        private JsonNode Dispatch(string cmd, Req r)
        {
            switch (cmd)
            {
                case "device/activate": return Activate(r);
                case "user/login": return Login(r);
                case "user/sms_captcha": return SendSms(r);
                case "user/get": return UserJson(RequireUser(r), r.Token);
                case "user/logout": tokens.Remove(r.Token ?? ""); return new JsonObject();
                case "user/cancel": return Cancel(r);
                case "user/bind_phone": return BindPhone(r);
                case "student/add": return AddStudent(r, Str(r.Body, "nickname"));
                case "student/auto_add": return AddStudent(r, "宝贝");
                case "track/event": return new JsonObject();
                case "bundle_config/get": return new JsonObject { ["bundlesUrl"] = BaseUrl + "files/bundles/" };
                case "course/get": return CourseGet(r);
                case "student_level/get": return LevelGet(r);
                case "student_level/update_course": return LevelUpdate(r);
                case "activity_log/add": return AddActivityLog(r);
                case "student_creation/add": return AddCreation(r);
                case "official_account/get":
                    return new JsonObject { ["configId"] = 1, ["qrcodeUrl"] = BaseUrl + "files/qr/official.png", ["accountName"] = "DaldeZo音乐" };
                case "customer_service/get":
                    return new JsonObject { ["configId"] = 2, ["qrcodeUrl"] = BaseUrl + "files/qr/service.png", ["wxId"] = "daldezo_service" };
                case "metronome/set_timbre": RequireUser(r).TimbreId = Int(r.Body, "timbreId"); return new JsonObject();
                case "metronome/get_preference": return RequireUser(r).Preference?.DeepClone();
                case "metronome/set_preference": RequireUser(r).Preference = r.Body.DeepClone().AsObject(); return new JsonObject();
                case "recommend/gets_by_scene": return Recommend(Int(r.Body, "scene"));
                case "payment/user/query": return Payments(RequireUser(r));
                default: throw new Refusal(404, "未知接口: " + cmd);
            }
        }

        private long NextId()
        {
            return ++nextId;
        }

        private User RequireUser(Req r)
        {
            if (r.Token == null || !tokens.TryGetValue(r.Token, out User user))
            {
                throw new Refusal(401, "登录已失效，请重新登录");
            }
            return user;
        }

        private string NewToken(User user)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return token;
        }

        private User NewUser(int type, string phone, Req r)
        {
            var user = new User { UserId = NextId(), UserType = type, Phone = phone, ChannelId = Long(r.Header, "channelId") };
            user.UserName = phone == null ? "游客" + user.UserId : "用户" + phone.Substring(Math.Max(0, phone.Length - 4));
            users[user.UserId] = user;
            return user;
        }

        private static JsonObject UserJson(User user, string token)
        {
            return new JsonObject
            {
                ["userId"] = user.UserId,
                ["userName"] = user.UserName,
                ["phone"] = user.Phone,
                ["token"] = token,
                ["userType"] = user.UserType,
                ["channelId"] = user.ChannelId,
                ["students"] = new JsonArray(user.Students.Select(s => s.DeepClone()).ToArray())
            };
        }

        private JsonNode Activate(Req r)
        {
            JsonObject device = r.Body.DeepClone().AsObject();
            long deviceId = Long(device, "deviceId");
            if (deviceId == 0 || !devices.ContainsKey(deviceId))
            {
                deviceId = NextId();
            }
            device["deviceId"] = deviceId;
            device["loginMode"] = Int(device, "loginMode") != 0 ? Int(device, "loginMode") : 3;
            devices[deviceId] = device;
            return device.DeepClone();
        }

        private void CheckSms(string phone, string code)
        {
            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(code) || !smsCodes.TryGetValue(phone, out string expected) || expected != code)
            {
                throw new Refusal(1001, "验证码错误或已失效");
            }
            smsCodes.Remove(phone);
        }

        private JsonNode Login(Req r)
        {
            User user;
            switch (Int(r.Body, "loginType"))
            {
                case 3:
                    string phone = Str(r.Body, "phone");
                    CheckSms(phone, Str(r.Body, "code"));
                    user = users.Values.FirstOrDefault(u => u.Phone == phone) ?? NewUser(Member, phone, r);
                    return UserJson(user, NewToken(user));
                case 4:
                    string token = Str(r.Body, "code");
                    long userId = Long(r.Body, "userId");
                    if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out user) || (userId != 0 && userId != user.UserId))
                    {
                        throw new Refusal(1002, "登录已失效，请重新登录");
                    }
                    return UserJson(user, token);
                case 5:
                    long deviceId = Long(r.Header, "deviceId");
                    if (deviceId == 0 || !guestOfDevice.TryGetValue(deviceId, out long guestId) || !users.TryGetValue(guestId, out user))
                    {
                        user = NewUser(Guest, null, r);
                        if (deviceId != 0)
                        {
                            guestOfDevice[deviceId] = user.UserId;
                        }
                    }
                    return UserJson(user, NewToken(user));
                default:
                    throw new Refusal(400, "不支持的登录方式");
            }
        }

        private JsonNode SendSms(Req r)
        {
            string phone = Str(r.Body, "mobile");
            if (string.IsNullOrEmpty(phone))
            {
                throw new Refusal(400, "请输入手机号");
            }
            string code = random.Next(1000, 10000).ToString();
            smsCodes[phone] = code;
            return new JsonObject { ["smsCode"] = code };
        }

        private JsonNode Cancel(Req r)
        {
            User user = RequireUser(r);
            users.Remove(user.UserId);
            foreach (string token in tokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
            {
                tokens.Remove(token);
            }
            return UserJson(user, null);
        }

        private JsonNode BindPhone(Req r)
        {
            User user = RequireUser(r);
            string phone = Str(r.Body, "mobile");
            CheckSms(phone, Str(r.Body, "smsCode"));
            if (users.Values.Any(u => u != user && u.Phone == phone))
            {
                throw new Refusal(1003, "该手机号已绑定其他账号");
            }
            user.Phone = phone;
            user.UserType = Math.Max(user.UserType, Member);
            return new JsonObject { ["mobile"] = phone };
        }

        private JsonNode AddStudent(Req r, string nickname)
        {
            User user = RequireUser(r);
            long id = NextId();
            int birth = Int(r.Body, "birth");
            string teacherNo = Str(r.Body, "teacherNo");
            // The child's teacher: the one the request names, else the one serving the user's channel.
            JsonObject teacher = teachers.Cast<JsonObject>().FirstOrDefault(t =>
                string.IsNullOrEmpty(teacherNo) ? Long(t, "channelId") == user.ChannelId : Str(t, "teacherNo") == teacherNo);
            var student = new JsonObject
            {
                ["studentId"] = id,
                ["studentNo"] = "S" + id,
                ["nickname"] = string.IsNullOrEmpty(nickname) ? "宝贝" : nickname,
                ["age"] = birth > 190000 ? Math.Max(0, DateTime.Now.Year - birth / 100) : 0,
                ["birth"] = birth,
                ["gender"] = Int(r.Body, "gender"),
                ["teacherId"] = Long(teacher, "teacherId"),
                ["teacherNo"] = Str(teacher, "teacherNo") ?? (string.IsNullOrEmpty(teacherNo) ? null : teacherNo),
                ["teacherNickname"] = Str(teacher, "nickname"),
                ["teacherPhone"] = Str(teacher, "phone")
            };
            user.Students.Add(student);
            return student.DeepClone();
        }

        /// <summary>The orders paid from the user's phone, each valid for its validDays from its paymentTime.</summary>
        private JsonNode Payments(User user)
        {
            var answer = new JsonArray();
            foreach (JsonObject payment in payments.Cast<JsonObject>().Where(p => user.Phone != null && Str(p, "phone") == user.Phone))
            {
                JsonObject copy = payment.DeepClone().AsObject();
                copy.Remove("phone");
                DateTime paid = DateTime.Parse(Str(payment, "paymentTime"), CultureInfo.InvariantCulture);
                copy["validFrom"] = paid.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                copy["validTo"] = paid.AddDays(Int(payment, "validDays")).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                answer.Add(copy);
            }
            return answer;
        }

        private JsonObject FindCourse(long courseId)
        {
            JsonObject course = courses.Cast<JsonObject>().FirstOrDefault(c => Long(c, "courseId") == courseId);
            return course ?? throw new Refusal(404, "课程不存在: " + courseId);
        }

        /// <summary>The course's units, or only the one the request names by unitId or unitTag.</summary>
        private static IEnumerable<JsonObject> Units(JsonObject course, JsonObject request)
        {
            JsonObject wanted = (request["units"] as JsonArray)?.FirstOrDefault() as JsonObject;
            long unitId = Long(wanted, "unitId");
            string unitTag = Str(wanted, "unitTag");
            return Children(course, "units").Cast<JsonObject>().Where(u =>
                (unitId == 0 || Long(u, "unitId") == unitId) && (string.IsNullOrEmpty(unitTag) || Str(u, "unitTag") == unitTag));
        }

        private JsonNode CourseGet(Req r)
        {
            JsonObject course = FindCourse(Long(r.Body, "courseId"));
            JsonObject answer = course.DeepClone().AsObject();
            answer["units"] = new JsonArray(Units(course, r.Body).Select(u => u.DeepClone()).ToArray());
            return answer;
        }

        private Progress ProgressOf(Req r)
        {
            string key = RequireUser(r).UserId + "/" + Long(r.Header, "studentId");
            if (!progress.TryGetValue(key, out Progress p))
            {
                p = new Progress();
                progress[key] = p;
            }
            return p;
        }

        private JsonNode LevelGet(Req r)
        {
            Progress p = ProgressOf(r);
            return LevelStatus(FindCourse(Long(r.Body, "courseId")), r.Body, p);
        }

        private JsonNode LevelUpdate(Req r)
        {
            Progress p = ProgressOf(r);
            long sectionId = Long(r.Body, "sectionId");
            if (!courseOfSection.TryGetValue(sectionId, out long courseId))
            {
                throw new Refusal(404, "小节不存在: " + sectionId);
            }
            p.Completed.Add(sectionId);
            return LevelStatus(FindCourse(courseId), new JsonObject(), p);
        }

        /// <summary>
        /// Sections open one after another in course order: completed ones are COMPLETED, the first one that is
        /// not is INCOMPLETE (and becomes the cur* position), the rest LOCKED. A lesson is COMPLETED when all its
        /// sections are, INCOMPLETE when one is open or done, else LOCKED.
        /// </summary>
        private static JsonObject LevelStatus(JsonObject course, JsonObject request, Progress p)
        {
            var lessons = new JsonArray();
            var answer = new JsonObject { ["courseId"] = Long(course, "courseId"), ["levelStatus"] = Incomplete, ["lessons"] = lessons };
            bool opened = false;
            bool allDone = true;
            foreach (JsonObject unit in Units(course, request))
            {
                foreach (JsonObject lesson in Children(unit, "lessons").Cast<JsonObject>())
                {
                    var sections = new JsonArray();
                    int done = 0;
                    bool open = false;
                    float stars = 0;
                    foreach (JsonObject section in Children(lesson, "sections").Cast<JsonObject>())
                    {
                        long sectionId = Long(section, "sectionId");
                        int status = Locked;
                        if (p.Completed.Contains(sectionId))
                        {
                            status = Completed;
                            done++;
                        }
                        else if (!opened)
                        {
                            status = Incomplete;
                            opened = open = true;
                        }
                        if (status == Incomplete || !opened)
                        {
                            answer["curUnitId"] = Long(unit, "unitId");
                            answer["curUnitTag"] = Str(unit, "unitTag");
                            answer["curLessonId"] = Long(lesson, "lessonId");
                            answer["curSectionId"] = sectionId;
                        }
                        float score = p.Stars.TryGetValue(sectionId, out float best) ? best : 0f;
                        stars += score;
                        sections.Add(new JsonObject
                        {
                            ["sectionId"] = sectionId,
                            ["levelStatus"] = status,
                            ["score"] = score,
                            ["fullScore"] = FullStars
                        });
                    }
                    allDone &= done == sections.Count;
                    lessons.Add(new JsonObject
                    {
                        ["lessonId"] = Long(lesson, "lessonId"),
                        ["levelStatus"] = sections.Count > 0 && done == sections.Count ? Completed : open || done > 0 || sections.Count == 0 ? Incomplete : Locked,
                        ["sections"] = sections,
                        ["score"] = stars,
                        ["fullScore"] = FullStars * sections.Count
                    });
                }
            }
            if (allDone && lessons.Count > 0)
            {
                answer["levelStatus"] = Completed;
            }
            return answer;
        }

        /// <summary>
        /// Settles a practice log from its counts: accuracy weighs excellent 1, good 0.8, poor 0.5, miss 0 over
        /// total (notes never rated count as missed), score is accuracy in half stars out of 3, rank 1/2/3 from
        /// accuracy 0.85 and 0.6. A completed log (not in try mode) completes its section.
        /// </summary>
        private JsonNode AddActivityLog(Req r)
        {
            Progress p = ProgressOf(r);
            JsonObject body = r.Body;
            int excellent = Int(body, "excellent");
            int good = Int(body, "good");
            int poor = Int(body, "poor");
            int miss = Int(body, "miss");
            int total = Math.Max(Int(body, "total"), excellent + good + poor + miss);
            bool complete = Int(body, "complete") == 1;
            float accuracy = total == 0 ? (complete ? 1f : 0f) : (excellent + 0.8f * good + 0.5f * poor) / total;
            float score = (float)(Math.Round(accuracy * FullStars * 2, MidpointRounding.AwayFromZero) / 2);
            int rank = accuracy >= 0.85f ? 1 : accuracy >= 0.6f ? 2 : 3;
            string[] comments = { "太棒了，节奏非常准确！", "做得不错，继续加油！", "再多练习一下吧！" };
            long logId = Long(body, "activityLogId");
            logId = logId != 0 ? logId : NextId();

            JsonObject log = body.DeepClone().AsObject();
            log["activityLogId"] = logId;
            log["studentId"] = Long(r.Header, "studentId");
            activityLogs.Add(log);
            if (sectionOfActivity.TryGetValue(Long(body, "activityId"), out long sectionId))
            {
                p.Stars[sectionId] = Math.Max(score, p.Stars.TryGetValue(sectionId, out float best) ? best : 0f);
                if (complete && Int(body, "activityMode") != 3)
                {
                    p.Completed.Add(sectionId);
                }
            }
            return new JsonObject
            {
                ["activityLogId"] = logId,
                ["score"] = score,
                ["accuracy"] = (float)Math.Round(accuracy, 4),
                ["rank"] = rank,
                ["comments"] = comments[rank - 1]
            };
        }

        /// <summary>
        /// Keeps a student's creation (the body with its score) and settles it: a creation of a known section
        /// with at least one note or rest earns full stars; an empty one is refused.
        /// </summary>
        private JsonNode AddCreation(Req r)
        {
            Progress p = ProgressOf(r);
            if (!courseOfSection.ContainsKey(Long(r.Body, "sectionId")))
            {
                throw new Refusal(404, "小节不存在: " + Long(r.Body, "sectionId"));
            }
            bool hasNotes = (r.Body["score"]?["Parts"] as JsonArray)?.Any(part => (part?["Measures"] as JsonArray)?
                .Any(m => (m?["MeasureElements"] as JsonArray)?.Count > 0) == true) == true;
            if (!hasNotes)
            {
                throw new Refusal(400, "作品是空的");
            }
            long id = NextId();
            JsonObject creation = r.Body.DeepClone().AsObject();
            creation["studentCreationId"] = id;
            creation["studentId"] = Long(r.Header, "studentId");
            creations.Add(creation);
            p.Stars[Long(r.Body, "sectionId")] = FullStars;
            return new JsonObject { ["activityLogId"] = id, ["score"] = FullStars, ["accuracy"] = 1f, ["rank"] = 1, ["comments"] = "作品已保存，真棒！" };
        }

        private JsonNode Recommend(int scene)
        {
            var answer = new JsonArray();
            foreach (JsonObject item in recommends.Cast<JsonObject>())
            {
                if ((item["scenes"] as JsonArray)?.Any(s => s != null && (int)s == scene) == true)
                {
                    JsonObject copy = item.DeepClone().AsObject();
                    copy.Remove("scenes");
                    answer.Add(copy);
                }
            }
            return answer;
        }
    }
}
