// The ids of the app's resources (the files under Resources: drawable, layout, menu, raw, values, xml),
// kept in source as a Xamarin Android project keeps its Resource.designer.cs. Each kind has its own range
// (0x7F01xxxx attributes, 0x7F02xxxx drawables, 0x7F03xxxx layouts ...), numbered in name order; a new
// resource takes the next free value of its kind. Attribute.actionBarSize and
// Style.Theme_AppCompat_Light_Dialog_Alert are the support library's own resources, which the app names.
#pragma warning disable 1591

namespace Cyvator.qdex.Play.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            // aapt resource value: 0x7F010000
            public const int actionBarSize = 2130771968;

            private Attribute()
            {
            }
        }

        public partial class Drawable
        {
            // aapt resource value: 0x7F020000
            public const int checkbox = 2130837504;

            // aapt resource value: 0x7F020001
            public const int ic_arrow_back_white_24dp = 2130837505;

            // aapt resource value: 0x7F020002
            public const int ic_close_white_24dp = 2130837506;

            // aapt resource value: 0x7F020003
            public const int play_icon = 2130837507;

            // aapt resource value: 0x7F020004
            public const int rounded_corners_transparent_10dp = 2130837508;

            // aapt resource value: 0x7F020005
            public const int image_loading = 2130837509;

            // aapt resource value: 0x7F020006
            public const int image_not_available = 2130837510;

            // aapt resource value: 0x7F020007
            public const int image_placeholder = 2130837511;

            // aapt resource value: 0x7F020008
            public const int loading_animation = 2130837512;

            private Drawable()
            {
            }
        }

        public partial class Layout
        {
            // aapt resource value: 0x7F030000
            public const int about_qdex_activity = 2130903040;

            // aapt resource value: 0x7F030001
            public const int account_details_activity = 2130903041;

            // aapt resource value: 0x7F030002
            public const int account_details_activity_tab = 2130903042;

            // aapt resource value: 0x7F030003
            public const int account_details_change_password_page_fragment = 2130903043;

            // aapt resource value: 0x7F030004
            public const int account_details_update_name_page_fragment = 2130903044;

            // aapt resource value: 0x7F030005
            public const int account_options_activity = 2130903045;

            // aapt resource value: 0x7F030006
            public const int activity_library = 2130903046;

            // aapt resource value: 0x7F030007
            public const int callout = 2130903047;

            // aapt resource value: 0x7F030008
            public const int callout_arrow = 2130903048;

            // aapt resource value: 0x7F030009
            public const int delete_account_activity = 2130903049;

            // aapt resource value: 0x7F03000A
            public const int empty_library_module_cell = 2130903050;

            // aapt resource value: 0x7F03000B
            public const int feedback_module_cell = 2130903051;

            // aapt resource value: 0x7F03000C
            public const int forgot_password_activity = 2130903052;

            // aapt resource value: 0x7F03000D
            public const int group_cell = 2130903053;

            // aapt resource value: 0x7F03000E
            public const int login_activity = 2130903054;

            // aapt resource value: 0x7F03000F
            public const int logout_options_activity = 2130903055;

            // aapt resource value: 0x7F030010
            public const int module_cell = 2130903056;

            // aapt resource value: 0x7F030011
            public const int module_details_activity = 2130903057;

            // aapt resource value: 0x7F030012
            public const int module_menu_adjust_text_size = 2130903058;

            // aapt resource value: 0x7F030013
            public const int module_menu_adjust_text_size_result = 2130903059;

            // aapt resource value: 0x7F030014
            public const int register_account_activity = 2130903060;

            // aapt resource value: 0x7F030015
            public const int settings_activity = 2130903061;

            // aapt resource value: 0x7F030016
            public const int settings_list_button_cell = 2130903062;

            // aapt resource value: 0x7F030017
            public const int settings_list_cell = 2130903063;

            // aapt resource value: 0x7F030018
            public const int settings_list_header = 2130903064;

            // aapt resource value: 0x7F030019
            public const int settings_list_radio_cell = 2130903065;

            // aapt resource value: 0x7F03001A
            public const int settings_list_switch_cell = 2130903066;

            // aapt resource value: 0x7F03001B
            public const int terms_and_conditions_activity = 2130903067;

            // aapt resource value: 0x7F03001C
            public const int toolbar_activity = 2130903068;

            private Layout()
            {
            }
        }

        public partial class Raw
        {
            // aapt resource value: 0x7F040000
            public const int ok = 2130968576;

            private Raw()
            {
            }
        }

        public partial class Xml
        {
            // aapt resource value: 0x7F050000
            public const int file_paths = 2131034112;

            private Xml()
            {
            }
        }

        public partial class Color
        {
            // aapt resource value: 0x7F060000
            public const int base_bar_color = 2131099648;

            private Color()
            {
            }
        }

        public partial class Dimension
        {
            // aapt resource value: 0x7F070000
            public const int special_module_cell_height = 2131165184;

            private Dimension()
            {
            }
        }

        public partial class Style
        {
            // aapt resource value: 0x7F080000
            public const int Theme_AppCompat_Light_Dialog_Alert = 2131230720;

            // aapt resource value: 0x7F080001
            public const int Theme_Codex = 2131230721;

            // aapt resource value: 0x7F080002
            public const int Theme_Dialog = 2131230722;

            // aapt resource value: 0x7F080003
            public const int Theme_FullScreenDialog = 2131230723;

            private Style()
            {
            }
        }

        public partial class Id
        {
            // aapt resource value: 0x7F090000
            public const int about_text = 2131296256;

            // aapt resource value: 0x7F090001
            public const int account_details_activity_sliding_tabs = 2131296257;

            // aapt resource value: 0x7F090002
            public const int account_details_activity_view_pager = 2131296258;

            // aapt resource value: 0x7F090003
            public const int account_details_change_password_confirm_new_password_edit_text_view = 2131296259;

            // aapt resource value: 0x7F090004
            public const int account_details_change_password_confirm_password_label = 2131296260;

            // aapt resource value: 0x7F090005
            public const int account_details_change_password_current_password_edit_text_view = 2131296261;

            // aapt resource value: 0x7F090006
            public const int account_details_change_password_current_password_label = 2131296262;

            // aapt resource value: 0x7F090007
            public const int account_details_change_password_new_password_edit_text_view = 2131296263;

            // aapt resource value: 0x7F090008
            public const int account_details_change_password_new_password_label = 2131296264;

            // aapt resource value: 0x7F090009
            public const int account_details_menu_done = 2131296265;

            // aapt resource value: 0x7F09000A
            public const int account_details_update_name_email_label = 2131296266;

            // aapt resource value: 0x7F09000B
            public const int account_details_update_name_email_text_view = 2131296267;

            // aapt resource value: 0x7F09000C
            public const int account_details_update_name_first_name_edit_text_view = 2131296268;

            // aapt resource value: 0x7F09000D
            public const int account_details_update_name_first_name_label = 2131296269;

            // aapt resource value: 0x7F09000E
            public const int account_details_update_name_last_name_edit_text_view = 2131296270;

            // aapt resource value: 0x7F09000F
            public const int account_details_update_name_last_name_label = 2131296271;

            // aapt resource value: 0x7F090010
            public const int account_options_list = 2131296272;

            // aapt resource value: 0x7F090011
            public const int callout_text = 2131296273;

            // aapt resource value: 0x7F090012
            public const int change_to_custom_id = 2131296274;

            // aapt resource value: 0x7F090013
            public const int change_to_default_id = 2131296275;

            // aapt resource value: 0x7F090014
            public const int change_to_production_id = 2131296276;

            // aapt resource value: 0x7F090015
            public const int change_to_staging_id = 2131296277;

            // aapt resource value: 0x7F090016
            public const int change_to_testing_id = 2131296278;

            // aapt resource value: 0x7F090017
            public const int cover_image = 2131296279;

            // aapt resource value: 0x7F090018
            public const int decrease_font_size_button = 2131296280;

            // aapt resource value: 0x7F090019
            public const int delete_account_cancel_button = 2131296281;

            // aapt resource value: 0x7F09001A
            public const int delete_account_confirm_button = 2131296282;

            // aapt resource value: 0x7F09001B
            public const int delete_account_content = 2131296283;

            // aapt resource value: 0x7F09001C
            public const int delete_account_menu_item = 2131296284;

            // aapt resource value: 0x7F09001D
            public const int empty_library_module_message_view = 2131296285;

            // aapt resource value: 0x7F09001E
            public const int empty_library_module_title_view = 2131296286;

            // aapt resource value: 0x7F09001F
            public const int feedback_module_negative_button = 2131296287;

            // aapt resource value: 0x7F090020
            public const int feedback_module_positive_button = 2131296288;

            // aapt resource value: 0x7F090021
            public const int feedback_module_question_text = 2131296289;

            // aapt resource value: 0x7F090022
            public const int forgot_password_activity_email_edit_text_view = 2131296290;

            // aapt resource value: 0x7F090023
            public const int forgot_password_activity_progress_bar = 2131296291;

            // aapt resource value: 0x7F090024
            public const int forgot_password_activity_reset_password_button = 2131296292;

            // aapt resource value: 0x7F090025
            public const int forgot_password_activity_root_view = 2131296293;

            // aapt resource value: 0x7F090026
            public const int forgot_password_activity_scroll_view = 2131296294;

            // aapt resource value: 0x7F090027
            public const int group_name = 2131296295;

            // aapt resource value: 0x7F090028
            public const int horizontal_list = 2131296296;

            // aapt resource value: 0x7F090029
            public const int increase_font_size_button = 2131296297;

            // aapt resource value: 0x7F09002A
            public const int library_delete_id = 2131296298;

            // aapt resource value: 0x7F09002B
            public const int library_download_id = 2131296299;

            // aapt resource value: 0x7F09002C
            public const int library_more_info_id = 2131296300;

            // aapt resource value: 0x7F09002D
            public const int library_open_id = 2131296301;

            // aapt resource value: 0x7F09002E
            public const int library_recycler_view = 2131296302;

            // aapt resource value: 0x7F09002F
            public const int library_settings_menu_item = 2131296303;

            // aapt resource value: 0x7F090030
            public const int library_stop_id = 2131296304;

            // aapt resource value: 0x7F090031
            public const int library_update_id = 2131296305;

            // aapt resource value: 0x7F090032
            public const int login_activity_email_edit_text_view = 2131296306;

            // aapt resource value: 0x7F090033
            public const int login_activity_forgot_password_text_view = 2131296307;

            // aapt resource value: 0x7F090034
            public const int login_activity_login_button = 2131296308;

            // aapt resource value: 0x7F090035
            public const int login_activity_password_edit_text_view = 2131296309;

            // aapt resource value: 0x7F090036
            public const int login_activity_progress_bar = 2131296310;

            // aapt resource value: 0x7F090037
            public const int login_activity_root_view = 2131296311;

            // aapt resource value: 0x7F090038
            public const int login_activity_scroll_view = 2131296312;

            // aapt resource value: 0x7F090039
            public const int logout_options_recycler_view = 2131296313;

            // aapt resource value: 0x7F09003A
            public const int module_details_activity_root_view = 2131296314;

            // aapt resource value: 0x7F09003B
            public const int module_details_author_text = 2131296315;

            // aapt resource value: 0x7F09003C
            public const int module_details_description_text = 2131296316;

            // aapt resource value: 0x7F09003D
            public const int module_details_image = 2131296317;

            // aapt resource value: 0x7F09003E
            public const int module_details_institution_text = 2131296318;

            // aapt resource value: 0x7F09003F
            public const int module_details_last_updated_text = 2131296319;

            // aapt resource value: 0x7F090040
            public const int module_details_publication_date_text = 2131296320;

            // aapt resource value: 0x7F090041
            public const int module_details_title_text = 2131296321;

            // aapt resource value: 0x7F090042
            public const int module_loading_image_id = 2131296322;

            // aapt resource value: 0x7F090043
            public const int module_loading_progress_bar_id = 2131296323;

            // aapt resource value: 0x7F090044
            public const int module_loading_text_id = 2131296324;

            // aapt resource value: 0x7F090045
            public const int module_menu = 2131296325;

            // aapt resource value: 0x7F090046
            public const int module_menu_button_id = 2131296326;

            // aapt resource value: 0x7F090047
            public const int module_menu_text_size_result = 2131296327;

            // aapt resource value: 0x7F090048
            public const int module_name = 2131296328;

            // aapt resource value: 0x7F090049
            public const int module_page_numbers_id = 2131296329;

            // aapt resource value: 0x7F09004A
            public const int module_state = 2131296330;

            // aapt resource value: 0x7F09004B
            public const int register_account_activity_confirm_password_edit_text_view = 2131296331;

            // aapt resource value: 0x7F09004C
            public const int register_account_activity_country_selector = 2131296332;

            // aapt resource value: 0x7F09004D
            public const int register_account_activity_email_edit_text_view = 2131296333;

            // aapt resource value: 0x7F09004E
            public const int register_account_activity_first_name_edit_text_view = 2131296334;

            // aapt resource value: 0x7F09004F
            public const int register_account_activity_last_name_edit_text_view = 2131296335;

            // aapt resource value: 0x7F090050
            public const int register_account_activity_password_edit_text_view = 2131296336;

            // aapt resource value: 0x7F090051
            public const int register_account_activity_progress_bar = 2131296337;

            // aapt resource value: 0x7F090052
            public const int register_account_activity_register_button = 2131296338;

            // aapt resource value: 0x7F090053
            public const int register_account_activity_root_view = 2131296339;

            // aapt resource value: 0x7F090054
            public const int register_account_activity_scroll_view = 2131296340;

            // aapt resource value: 0x7F090055
            public const int register_terms_age_checkbox = 2131296341;

            // aapt resource value: 0x7F090056
            public const int register_terms_agree_checkbox = 2131296342;

            // aapt resource value: 0x7F090057
            public const int register_terms_marketing_opt_in_checkbox = 2131296343;

            // aapt resource value: 0x7F090058
            public const int register_terms_privacy_policy_checkbox = 2131296344;

            // aapt resource value: 0x7F090059
            public const int settings_activity_expandable_list_view = 2131296345;

            // aapt resource value: 0x7F09005A
            public const int settings_list_cell_button = 2131296346;

            // aapt resource value: 0x7F09005B
            public const int settings_list_cell_progress_bar = 2131296347;

            // aapt resource value: 0x7F09005C
            public const int settings_list_cell_radio_button = 2131296348;

            // aapt resource value: 0x7F09005D
            public const int settings_list_cell_switch = 2131296349;

            // aapt resource value: 0x7F09005E
            public const int settings_list_cell_title = 2131296350;

            // aapt resource value: 0x7F09005F
            public const int settings_list_header_title = 2131296351;

            // aapt resource value: 0x7F090060
            public const int settings_toolbar_id = 2131296352;

            // aapt resource value: 0x7F090061
            public const int terms_age_checkbox = 2131296353;

            // aapt resource value: 0x7F090062
            public const int terms_agree_button = 2131296354;

            // aapt resource value: 0x7F090063
            public const int terms_agree_checkbox = 2131296355;

            // aapt resource value: 0x7F090064
            public const int terms_cancel_button = 2131296356;

            // aapt resource value: 0x7F090065
            public const int terms_conditions_menu_item = 2131296357;

            // aapt resource value: 0x7F090066
            public const int terms_marketing_opt_in_checkbox = 2131296358;

            // aapt resource value: 0x7F090067
            public const int terms_privacy_policy_checkbox = 2131296359;

            // aapt resource value: 0x7F090068
            public const int toolbar_container_id = 2131296360;

            // aapt resource value: 0x7F090069
            public const int toolbar_toolbar_id = 2131296361;

            // aapt resource value: 0x7F09006A
            public const int view_pager_id = 2131296362;

            private Id()
            {
            }
        }

        public partial class Menu
        {
            // aapt resource value: 0x7F0A0000
            public const int account_details_menu = 2131361792;

            // aapt resource value: 0x7F0A0001
            public const int change_environment_menu = 2131361793;

            // aapt resource value: 0x7F0A0002
            public const int delete_account_menu = 2131361794;

            // aapt resource value: 0x7F0A0003
            public const int library_activity_menu = 2131361795;

            // aapt resource value: 0x7F0A0004
            public const int library_menu = 2131361796;

            // aapt resource value: 0x7F0A0005
            public const int module_menu = 2131361797;

            // aapt resource value: 0x7F0A0006
            public const int terms_conditions_menu = 2131361798;

            private Menu()
            {
            }
        }
    }
}
#pragma warning restore 1591
