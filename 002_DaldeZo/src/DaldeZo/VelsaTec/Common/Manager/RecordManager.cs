/*
 * Saves, loads and deletes typed values by key with Easy Save 3 (ES3), using three separate record
 * files: one for device data, one for game data and one for settings. Each public method picks its
 * file name and forwards to a shared private helper, so a key only clashes with keys in the same
 * file. Loading a missing key logs a warning and returns the type's default value.
 */
using DaldeZo.VelsaTec.Common;
using DaldeZo.VelsaTec.Logs;

namespace DaldeZo.VelsaTec.Common.Manager
{
    public class RecordManager : Singleton<RecordManager>
    {

        #region 数据名称

        const string systemDataName = "DeviceInfoKey";

        const string gameDataName = "MyUIGlobalData";

        const string settingDataName = "SettingData";

        #endregion

        #region 密钥
        const string password = "RECORD_PASSWORD_PLACEHOLDER";

        #endregion
        /// <summary>
        /// Being expression-bodied, this builds a new ES3Settings object on every access, with
        /// encryption type None and the password constant.
        /// </summary>
        ES3Settings recordSettings => new ES3Settings(ES3.EncryptionType.None, password);
        /// <summary>
        /// Returns the stored value unchanged so a caller can save and use a value in one
        /// expression. For example, x = SaveGameRecord("level", 3) stores 3 and assigns 3.
        /// </summary>
        private T Save<T>(string key, T value, string recordPath)
        {
            ES3.Save(key, value,recordPath,recordSettings);
            return value;
        }

        private void Delete(string key, string recordPath)
        {
            ES3.DeleteKey(key, recordPath, recordSettings);
        }
        /// <summary>
        /// 加载存档
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        /// <param name="recordPath">存档名</param>
        private T LoadRecord<T>(string key, string recordPath)
        {
            // A missing key gives default(T): null for reference types and 0 or false for value
            // types. A caller cannot tell that result apart from a saved default value.
            if (ES3.KeyExists(key, recordPath))
            {
                return ES3.Load<T>(key, recordPath);
            }
            else
            {
                Log.Warning("存档key " + key + "不存在");
                return default;
            }
        }
        /// <summary>
        /// 保存设备数据数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        /// <param name="value">数据值</param>
        public T SaveSystemRecord<T>(string key, T value)
        {
           return Save(key, value, systemDataName);
        }
        /// <summary>
        /// 删除系统存档
        /// </summary>
        public void DeletSystemRecord(string key)
        {
             // Deletes only from the device-data file, so the same key in the game or settings
             // file is left untouched.
             Delete(key, systemDataName);
        }
    /// <summary>
    /// 保存游戏数据数据
    /// </summary>
    /// <typeparam name="T">数据类型</typeparam>
    /// <param name="key">键名</param>
    /// <param name="value">数据值</param>
        public T SaveGameRecord<T>(string key, T value)
        {
            // Game data and settings live in different files, so saving the same key through
            // SaveGameRecord and SaveSettingRecord keeps two independent values.
            return Save(key, value,gameDataName);
        }
        /// <summary>
        /// 删除游戏存档
        /// </summary>
        public void DeletGameRecord(string key)
        {
             Delete(key, gameDataName);
        }
        /// <summary>
        /// 保存游戏配置数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        /// <param name="value">数据值</param>
        public T SaveSettingRecord<T>(string key, T value)
        {
            return Save(key, value, settingDataName);
        }
        /// <summary>
        /// 删除游戏配置数据
        /// </summary>
        /// <param name="key">键名</param>
        public void DeletSettingRecord(string key)
        {
             Delete(key,settingDataName);
        }
        /// <summary>
        /// 加载指定游戏数据数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        public T LoadGameRecord<T>(string key)
        {
            return LoadRecord<T>(key, gameDataName);  
        }
        /// <summary>
        /// 加载指定设备数据数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        public T LoadSystemRecord<T>(string key)
        {
           return LoadRecord<T>(key, systemDataName);
        }
        /// <summary>
        /// 加载指定配置数据数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">键名</param>
        public T LoadSettingRecord<T>(string key)
        {
            return LoadRecord<T>(key, settingDataName);
        }

    }


}
