// Stand-in of the app's backend server: its state kept in a file, so the server a later start of the program
// runs knows the accounts, tokens, devices and progress of the earlier ones, as a real server would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Backend
{
    public sealed partial class BackendServer
    {
        private string stateFile;

        /// <summary>The guest account of each device (header deviceId): a guest login from it gets that account back.</summary>
        private readonly Dictionary<long, long> guestOfDevice = new Dictionary<long, long>();

        private void LoadState()
        {
            if (stateFile == null || !File.Exists(stateFile))
            {
                return;
            }
            JsonObject s = JsonNode.Parse(File.ReadAllText(stateFile)).AsObject();
            nextId = Long(s, "nextId");
            foreach (JsonObject u in Children(s, "users").Cast<JsonObject>())
            {
                var user = new User
                {
                    UserId = Long(u, "userId"), UserName = Str(u, "userName"), Phone = Str(u, "phone"), UserType = Int(u, "userType"),
                    ChannelId = Long(u, "channelId"), TimbreId = Int(u, "timbreId"), Preference = u["preference"]?.DeepClone().AsObject()
                };
                user.Students.AddRange(Children(u, "students").Select(x => x.DeepClone().AsObject()));
                users[user.UserId] = user;
            }
            foreach (var t in s["tokens"].AsObject())
            {
                tokens[t.Key] = users[(long)t.Value];
            }
            foreach (var d in s["devices"].AsObject())
            {
                devices[long.Parse(d.Key)] = d.Value.DeepClone().AsObject();
            }
            foreach (var g in s["guests"].AsObject())
            {
                guestOfDevice[long.Parse(g.Key)] = (long)g.Value;
            }
            foreach (var p in s["progress"].AsObject())
            {
                var entry = new Progress();
                entry.Completed.UnionWith(Children(p.Value.AsObject(), "completed").Select(x => (long)x));
                foreach (var star in p.Value["stars"].AsObject())
                {
                    entry.Stars[long.Parse(star.Key)] = (float)star.Value;
                }
                progress[p.Key] = entry;
            }
            activityLogs.AddRange(Children(s, "activityLogs").Select(x => x.DeepClone().AsObject()));
            creations.AddRange(Children(s, "creations").Select(x => x.DeepClone().AsObject()));
        }

        private void SaveState()
        {
            if (stateFile == null)
            {
                return;
            }
            var s = new JsonObject
            {
                ["nextId"] = nextId,
                ["users"] = new JsonArray(users.Values.Select(u => (JsonNode)new JsonObject
                {
                    ["userId"] = u.UserId, ["userName"] = u.UserName, ["phone"] = u.Phone, ["userType"] = u.UserType,
                    ["channelId"] = u.ChannelId, ["timbreId"] = u.TimbreId, ["preference"] = u.Preference?.DeepClone(),
                    ["students"] = new JsonArray(u.Students.Select(x => x.DeepClone()).ToArray())
                }).ToArray()),
                ["tokens"] = new JsonObject(tokens.Where(t => users.ContainsKey(t.Value.UserId)).Select(t => KeyValuePair.Create(t.Key, (JsonNode)t.Value.UserId))),
                ["devices"] = new JsonObject(devices.Select(d => KeyValuePair.Create(d.Key.ToString(), d.Value.DeepClone()))),
                ["guests"] = new JsonObject(guestOfDevice.Select(g => KeyValuePair.Create(g.Key.ToString(), (JsonNode)g.Value))),
                ["progress"] = new JsonObject(progress.Select(p => KeyValuePair.Create(p.Key, (JsonNode)new JsonObject
                {
                    ["completed"] = new JsonArray(p.Value.Completed.Select(x => (JsonNode)x).ToArray()),
                    ["stars"] = new JsonObject(p.Value.Stars.Select(x => KeyValuePair.Create(x.Key.ToString(), (JsonNode)x.Value)))
                }))),
                ["activityLogs"] = new JsonArray(activityLogs.Select(x => x.DeepClone()).ToArray()),
                ["creations"] = new JsonArray(creations.Select(x => x.DeepClone()).ToArray())
            };
            // Written beside it and renamed over it, so a server starting meanwhile never reads a half-written file.
            string written = stateFile + "." + System.Guid.NewGuid().ToString("N");
            File.WriteAllText(written, s.ToJsonString(WriteOptions));
            File.Move(written, stateFile, true);
        }
    }
}
