/*
 * Builds a name-to-sprite map of every sprite packed in a SpriteAtlas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

namespace Monster.Utils
{
    public static class SpriteAtlasExtension
    {
        /// <summary>
        /// Gets a dictionray of all sprites in a SpriteAtlas
        /// </summary>
        public static IDictionary<string, Sprite> GetAllSprites(this SpriteAtlas spriteAtlas)
        {
            var sprites = new Sprite[spriteAtlas.spriteCount];
            spriteAtlas.GetSprites(sprites);

            IDictionary<string, Sprite> spritesByName = new Dictionary<string, Sprite>();
            for (int i = 0; i < sprites.Length; i++)
            {
                // SpriteAtlas.GetSprites returns clones named like "coin(Clone)", which are stored
                // here as "coin". Two sprites with the same stripped name make Add throw.
                spritesByName.Add(sprites[i].name.Replace("(Clone)", string.Empty), sprites[i]);
            }
            return spritesByName;
        }
    }
}
