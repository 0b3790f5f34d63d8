// Stand-in of Easy Save 3: each save file is a JSON object of keys under persistentDataPath; a value is written
// with its public fields and properties and its [ES3Serializable] private members, as ES3 does by default.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ES3SerializableAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ES3NonSerializableAttribute : Attribute { }

public class ES3Settings
{
    public ES3.EncryptionType encryptionType = ES3.EncryptionType.None;
    public string encryptionPassword;
    public ES3Settings() { }
    public ES3Settings(ES3.EncryptionType type, string password)
    {
        encryptionType = type;
        encryptionPassword = password;
    }
}

public static class ES3
{
    public enum EncryptionType { None, AES }

    sealed class Resolver : DefaultContractResolver
    {
        protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return objectType.GetFields(flags).Cast<MemberInfo>().Concat(objectType.GetProperties(flags))
                .Where(m => !m.IsDefined(typeof(ES3NonSerializableAttribute)) && !m.IsDefined(typeof(NonSerializedAttribute)) && !m.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                .Where(m => m.IsDefined(typeof(ES3SerializableAttribute)) || (m is FieldInfo f ? f.IsPublic && !f.IsInitOnly
                    : m is PropertyInfo p && p.GetMethod?.IsPublic == true && p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0))
                .ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            return p;
        }
    }

    static readonly JsonSerializerSettings json = new JsonSerializerSettings { ContractResolver = new Resolver(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

    static string PathOf(string file) => Path.Combine(Application.persistentDataPath, file);

    static JObject Read(string file)
    {
        var path = PathOf(file);
        return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
    }

    static void Write(string file, JObject root)
    {
        var path = PathOf(file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, root.ToString(Formatting.Indented));
    }

    /// <summary>
    /// The settings argument is ignored, so encryption is never applied and the file is always
    /// plain JSON; Easy Save 3 itself encrypts the file when the settings ask for AES.
    /// </summary>
    public static void Save<T>(string key, T value, string filePath, ES3Settings settings = null)
    {
        var root = Read(filePath);
        root[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(json));
        Write(filePath, root);
    }

    public static void Save<T>(string key, T value) => Save(key, value, "SaveFile.es3");

    /// <summary>
    /// As in Save, the settings argument is ignored, so no decryption is ever attempted.
    /// </summary>
    public static T Load<T>(string key, string filePath, ES3Settings settings = null)
    {
        var root = Read(filePath);
        if (!root.TryGetValue(key, out var token)) throw new System.Collections.Generic.KeyNotFoundException($"Key \"{key}\" was not found in file \"{filePath}\"");
        return token.ToObject<T>(JsonSerializer.Create(json));
    }

    public static T Load<T>(string key, string filePath, T defaultValue) => KeyExists(key, filePath) ? Load<T>(key, filePath) : defaultValue;

    public static bool KeyExists(string key, string filePath, ES3Settings settings = null) => Read(filePath).ContainsKey(key);

    public static void DeleteKey(string key, string filePath, ES3Settings settings = null)
    {
        var root = Read(filePath);
        if (root.Remove(key)) Write(filePath, root);
    }

    public static bool FileExists(string filePath) => File.Exists(PathOf(filePath));
    public static void DeleteFile(string filePath) => File.Delete(PathOf(filePath));
}
