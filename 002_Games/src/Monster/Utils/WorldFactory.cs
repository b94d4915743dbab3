/*
 * Turns world and place names into the World and Place enums and loads world, boss and stage
 * assets from Resources by paths built from those enum names. Enum.Parse throws when a name
 * matches no member. For a World value W, the boss path is "Boss/Worlds/W-Boss".
 */
using System;
using Monster.Map;
using UnityEngine;

namespace Monster.Utils
{
    public class WorldFactory : MonoBehaviour
    {
        public static World GetWorld(string world) {
            return (World) Enum.Parse(typeof(World), world);
        }

        public static Place GetPlace(string place) {
            return (Place) Enum.Parse(typeof(Place), place);
        }

        public static AbstractWorld GetAbstractWorld(World world, Transform parent) {
            // Passing false for worldPositionStays keeps the prefab's local position, rotation and
            // scale relative to parent.
            return Instantiate(Resources.Load<AbstractWorld>("Boss/Worlds/" + world), parent, false);
        }

        public static AbstractBoss GetAbstractBoss(World world, Transform parent) {
            return Instantiate(Resources.Load<AbstractBoss>("Boss/Worlds/" + world + "-Boss"), parent, false);
        }

        public static UnityEngine.Object GetBackdropImage(World world, Place place) {
            return Resources.Load("Boss/Stages/" + world + "/" + place + "Back");
        }

        public static UnityEngine.Object GetStageImage(World world, Place place) {
            return Resources.Load("Boss/Stages/" + world + "/" + place + "Stage");
        }
    }
}
