/*
 * Loads the binary table config once in Init and answers lookups from it. LoadConfig reads the
 * bytes asset through ResManager and deserializes it with the tabtoy reader into Config. It
 * rethrows on failure, so Config has to be filled before any path or metronome lookup. Path
 * lookups index the ResPath table by id. The tempo-to-beat map is built on first request and then
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DaldeZo.VelsaTec.Common.Data;
using TabToySpace;
using tabtoy;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Manager
{
    public class ConfigManager : Singleton<ConfigManager>
    {
        private readonly string configPath =
            $"Assets/Resource/RuntimeRes/Configs/ConfigData.bytes";
        
        private const string resRootPath = "Assets/Resource/RuntimeRes/";

        #region 初始化
        public override void Init()
        {
            LoadConfig();
        }

        // 加载表格配置
        //此处加载完Config的数据会保存在这里，而不需要再解析，配合ES3的默认缓存状态，可以优化性能
        public Table Config { get; private set; } = null;

        void LoadConfig()
        {
            using (var ms = new MemoryStream(ResManager.Instance.LoadTextAsset(configPath).bytes))
            {
                // Keeps the reader at the first byte of the asset before deserializing.
                ms.Position = 0;
                var reader = new TableReader(ms);
                // Config is assigned before Deserialize runs, so if it throws, the property
                // already holds a partly filled table.
                Config = new Table();
                try
                { 
                    // 反序列化到指定对象
                    Config.Deserialize(reader);
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // The exception is rethrown after printing, so Init fails with it as well.
                    throw;
                }
            }
        }
        #endregion

        #region 资源路径
        //Xml表的资源路径 传入ResPathID和资源名称和文件类型拼接成资源路径
        
        public string GetCurLan(int Id, params object[] param)
        {
            return null;
        }
        public string GetResPathById(int resId)
        {
            // Indexing the dictionary throws KeyNotFoundException for an id with no row.
            return Config.ResPathDataByResPathId[resId].Path;
        }

        //传入资源id返回资源目录地址
        public string GetResPath(int resId, string resName, PathData.FileExtension extension)
        {
            // Example: row path A/B, name Tick and an extension that prints as ogg give
            // A/B/Tick.ogg.
            return GetResPathById(resId) + "/" + resName + '.' + extension.FastEnumToString();
        }
        #endregion

        #region 节拍器相关表
        //节拍器拍子按照速度排序的拍子表

        private Dictionary<int, List<int>> beatTempoDic = null;
        
        //获取节拍器速度和拍子的字典集合
        public Dictionary<int, List<int>> GetMetronomeBeatTempo()
        {
            if (beatTempoDic == null)
            {
                // Built only on the first call and reused afterwards, so it reflects Config as it
                // was at that moment.
                beatTempoDic = new Dictionary<int, List<int>>();
                List<MetronomeData> rows = Config.MetronomeData;
                for (int i = 0, count = rows.Count; i < count; i++)
                {
                    MetronomeData data = rows[i];
                    // Rows are grouped by Tempo, with beats kept in table order and duplicates not
                    // removed. Example: rows (80,2), (80,4), (100,3) give {80:[2,4], 100:[3]}.
                    if (beatTempoDic.ContainsKey(data.Tempo))
                    {
                        beatTempoDic[data.Tempo].Add(data.Beat);
                    }
                    else
                    {
                        beatTempoDic.Add(data.Tempo, new List<int>() { data.Beat });
                    }
                }
            }
            return beatTempoDic;
        }

        public bool IsHumanVoice(int voiceId)
        {
            // Throws KeyNotFoundException for a voice id with no row.
            return Config.MetronomeAudioDataByID[voiceId].IsHumanVoice;
        }
        
        #endregion
    }
}
