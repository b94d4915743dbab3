/*
 * Loads one monster's sprites and localized texts from its name. Sprites come from Resources under
 * a per-monster folder, and texts come from I2 Localization terms keyed by the name.
 */
using UnityEngine;
using I2.Loc;

namespace Monster.Utils
{
    public class MonsterFactory
    {
        private string path;
        private string name;

        public MonsterFactory(string name)
        {
            this.name = name;
            // For the name "slime", the attack sprite path is "Boss/Monsters/slime/slime_atk".
            path = "Boss/Monsters/" + name + "/" + name + "_";
        }

        public Sprite[] GetNormals()
        {
            var normals = new Sprite[2];
            normals[0] = Resources.Load<Sprite>(path + "normal1");
            normals[1] = Resources.Load<Sprite>(path + "normal2");
            return normals;
        }

        public Sprite GetAttack()
        {
            return Resources.Load<Sprite>(path + "atk");
        }

        public Sprite GetDown()
        {
            return Resources.Load<Sprite>(path + "down");
        }

        public Sprite GetIcon()
        {
            return Resources.Load<Sprite>(path + "icon");
        }

        public string GetName()
        {
            return LocalizationManager.GetTranslation(name);
        }

        public string GetDescription()
        {
            return LocalizationManager.GetTranslation(name + "description");
        }

        public string GetLoggingName()
        {
            // Fetches the term in Japanese whatever the current language, so logged names are the
            // same for every player.
            return LocalizationManager.GetTranslation(name, true, 0, true, false, null, "Japanese");
        }
    }
}
