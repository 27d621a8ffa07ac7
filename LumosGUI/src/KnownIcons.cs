/*
 * Gathers, as static read-only strings, the icon names the GUI uses for edit and sort actions and
 * for kinds of items such as cues, devices, device groups, executors and DDF sources. Each field
 * name is the GUI concept, and its value is the icon name, which need not match it.
 */
namespace Lumos.GUI
{
    /// <summary>
    /// The fields are static readonly, not const, so their values are read at run time and cannot
    /// serve as switch case labels or attribute arguments.
    /// </summary>
    public static class KnownIcons
    {

        /// <summary>
        /// The value is an icon name that differs from the field name: the properties action shows
        /// the "preferences" icon.
        /// </summary>
        public static readonly string PROPERTIES = "preferences";
        public static readonly string SORT_UP_DOWN = "sort_up_down";
        public static readonly string SORT_LEFT_RIGHT = "sort_left_right";
        public static readonly string SORT_NAME_ASC = "sort_az_ascending2";
        public static readonly string SORT_NAME_DESC = "sort_az_descending2";

        public static readonly string SORT_ASC = "sort_ascending";

        public static readonly string SORT_DESC = "sort_descending";
        public static readonly string SORT_UP = "sort_up";
        /// <summary>
        /// This is an alias that is set from SORT_UP_DOWN. Static initializers run in textual
        /// order, so SORT_UP_DOWN must stay declared above this line, or SORT would be null.
        /// </summary>
        public static readonly string SORT = SORT_UP_DOWN;
        /// <summary>
        /// The shuffle action reuses the "recycle" icon.
        /// </summary>
        public static readonly string SHUFFLE = "recycle";
        public static readonly string ADD = "add";
        public static readonly string CUT = "cut";
        public static readonly string COPY = "copy";
        public static readonly string PASTE = "paste";
        public static readonly string DELETE = "delete";
        public static readonly string SELECT_ALL = "selection";
        
        public static readonly string CUE = "text";
        public static readonly string PRESET = "text_rich_colored";
        public static readonly string STAGE_VIEW = "stage_view";
        public static readonly string SOFTDESK_BRANCH = "folder_window";
        public static readonly string SOFTDESK = "window_sidebar";
        public static readonly string SCENELISTGROUP = "tables";
        public static readonly string SCENELIST = "table2";
        public static readonly string EXECUTOR_PAGE = "cubes";
        public static readonly string EXECUTOR = "cube_grey";
        public static readonly string DEVICES_PE = "folder_device";
        public static readonly string DEVICE = "device_light";
        public static readonly string DEVICE_GROUPS_PE = "package";
        public static readonly string DEVICE_GROUP = "devicegroup";
        public static readonly string ITEMLIST = "branch_element";
        
        public static readonly string TIMECODE = "history";
        public static readonly string FOLDER_OPEN = "folder_open";
        /// <summary>
        /// These five fields give one icon per kind of DDF source or state: user, project, library,
        /// favorite and error.
        /// </summary>
        public static readonly string USER_DDF = "pawn_glass_blue";
        public static readonly string PROJECT_DDF = "suitcase2";
        public static readonly string LIB_DDF = "earth";
        public static readonly string FAVORITE_DDF = "pin2_yellow";
        public static readonly string ERROR_DDF = "error";
        public static readonly string ELECTRICITY = "multimeter_analog";
        public static readonly string POWER_SOURCE = "plug";
        public static readonly string COLOR = "colors_rgb";
        public static readonly string GOBO = "gobo";
        public static readonly string POSITION = "position";
        public static readonly string MODBUS = "Modbus";
        public static readonly string GUI = "monitor_preferences";
        public static readonly string HAL = "cpu2";



    }
}
