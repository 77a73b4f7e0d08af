
/*
 * Fills SkillList from the atlas each time the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Добавление спрайтов для скиллов бота.
/// </summary>
public class ImagesForNPC : MonoBehaviour
{
    public Sprite Avatar;

    public UnityEngine.U2D.SpriteAtlas SpriteAtlasModule;

    public List<Sprite> SkillList;

    private void OnEnable()
    {
        var sprites = new Sprite[4];
        // GetSprites fills at most the four array slots.
        SpriteAtlasModule.GetSprites(sprites);
        SkillList = new List<Sprite>(sprites);
    }
    
}
