/*
 * Contract for loading Unity assets: a generic load by path, and prefab, sprite and audio loads
 * either by numeric ID or by path, plus text assets by path.
 */
using System;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Manager
{
    /// <summary>
    /// 资源等接口文档。之后所有的资源必须通过文档加载，路径可变。
    /// </summary>
    public interface IRes
    {
        T LoadRes<T>(string path) where T : UnityEngine.Object;
        GameObject LoadPrefab(int Id);
        Sprite LoadSprite(int Id);
        AudioClip LoadAudio(int Id);
        TextAsset LoadTextAsset(string path);
        GameObject LoadPrefab(string path);
        Sprite LoadSprite(string path);
        AudioClip LoadAudio(string path);
    }
}
