using MusicXml.Domain;
using System;

/// <summary>
/// 노트 유형별로 오브젝트를 등록하는 딕셔너리 클래스
/// </summary>
[System.Serializable]
public class NoteTypeDictionary : SerializableDictionary<Note.NoteType, UnityEngine.GameObject>
{

}
