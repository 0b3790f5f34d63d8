/*
 * Logs the GameObject's name, its active state, and its SpriteRenderer's sorting and sprite
 * details once on Start, to inspect how the sprite is set up.
 */
using UnityEngine;

/// <summary>
/// 测试脚本，定位问题，程序删除
/// </summary>
public class HMAFruitTest : MonoBehaviour {

    // Use this for initialization
	void Start () {
        var component = this.GetComponent<SpriteRenderer>();

        Debug.Log($"HMAFruitTest name:{gameObject.name} activeSelf:{gameObject.activeSelf} sprite sortingLayerName:{component.sortingLayerName} sprite.sortingOrder:{component.sortingOrder} sprite.sprite:{component.sprite}");
        if (component.sprite != null) {
            Debug.Log("HMAFruitTest sprite.name:" + component.sprite.name);
        }
    }
}
