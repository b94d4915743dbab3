/*
 * Serializable value type holding one level's settings: ordering, identity, text, hint flags,
 * answer choices, shape type, blade placement, custom line-and-dot data, a pre-cut setting and dot
 * visibility. Its fields are public and named in snake_case. The constructor copies each argument
 * into the field of the same name, except two flags whose parameter names differ. A default
 * instance has all arrays null.
 */
using UnityEngine;

namespace Games.DanmenKaizen {
    [System.Serializable]
    public struct LevelData {

        public int sortingnum;

        public int id;
        public string name;
        public int level;
        public string subtitle;
        public bool is_hint;
        public bool is_touch_hint;
        public int[] answer_choices;
        public int shape_type;
        public bool is_left_main_part;
        /// <summary>
        /// Blade placement is kept as plain float arrays, with no fixed length enforced here.
        /// </summary>
        public float[] blade_position;
        public float[] blade_rotate_around;
        public bool blade_custom_mode;
        public bool use_custom_line_and_dot;
        public float[] custom_line_and_dot_positions;
        public int precut_algo;
        public int[] dot_visibility;
        public LevelData(
        int sortingnum,
        int id,
        string name,
        int level,
        string subtitle,
        bool is_hint,
        bool is_touch_hint,
        int[] answer_choices,
        int shape_type,
        bool is_left_main_part,
        float[] blade_position,
        float[] blade_rotate_around,
        bool blade_custom_location,
        bool use_custome_line_and_dot,
        float[] custom_line_and_dot_positions,
        int precut_algo,
        int[] dot_visibility)
        {
            this.sortingnum = sortingnum;

            this.id = id;
            this.name = name;
            this.level = level;
            this.subtitle = subtitle;
            this.is_hint = is_hint;
            this.is_touch_hint = is_touch_hint;
            // Arrays are stored by reference, so later changes the caller makes to them show up in
            // this struct.
            this.answer_choices = answer_choices;
            this.shape_type = shape_type;
            this.is_left_main_part = is_left_main_part;
            this.blade_position = blade_position;
            this.blade_rotate_around = blade_rotate_around;
            // The parameter names blade_custom_location and use_custome_line_and_dot map to
            // blade_custom_mode and use_custom_line_and_dot.
            this.blade_custom_mode = blade_custom_location;
            this.use_custom_line_and_dot = use_custome_line_and_dot;
            this.custom_line_and_dot_positions = custom_line_and_dot_positions;
            this.precut_algo = precut_algo;
            this.dot_visibility = dot_visibility;
        }
    }
}
