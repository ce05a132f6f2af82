/*
 * Collects the names of analytics events as string members of one class, so code that records an
 * event can pass a shared name rather than retyping the literal. The class holds no state and no
 * methods; each member is only a name, and most are grouped by feature, often in offered/accepted
 * or displayed/clicked/closed sets for the same prompt. The string value, not the member name, is
 * what gets sent, so a value must stay exactly as it is for reports to keep matching data already
 * recorded.
 */
using UnityEngine;
using Core.Utils;
using Core.Analytics.OverwriteTests;
using Core.Analytics.GoogleAnalytics;
using Facebook.Unity;

namespace Core.Analytics
{
	/// <summary>
	/// Plain non-static class used only to group its members; every member is const or static, so
	/// nothing here needs an instance.
	/// </summary>
	public class Events
	{
        /// <summary>
        /// Values are snake_case by default; a few further down, such as the ad attribution and
        /// image size names, use camelCase or run words together, and those must be kept verbatim,
        /// since reports group events by the exact string.
        /// </summary>
        public const string SKIP_LEVEL_OFFERED = "skip_level_offered";
        public const string SKIP_LEVEL_ACCEPTED = "skip_level_accepted";
        /// <summary>
        /// The value does not always echo the member name: this one carries a prefix the name
        /// lacks, so search by value when matching a report entry back to its member.
        /// </summary>
        public const string SOLUTION_OFFERED = "see_solution_offered";
		public const string SOLUTION_ACCEPTED = "see_solution_accepted";
		public const string SLOW_DOWN_OFFERED = "slow_down_offered";
		public const string SLOW_DOWN_ACCEPTED = "slow_down_accepted";
		public const string HELPING_HAND_OFFERED = "helping_hand_offered";
		public const string HELPING_HAND_ACCEPTED = "helping_hand_accepted";
        /// <summary>
        /// Another member whose value is longer than its name suggests; the event actually sent is
        /// looper_game_over_stats.
        /// </summary>
        public const string GAME_OVER_STATS = "looper_game_over_stats";
        public const string ALL_LEVELS_PRESSED = "all_levels_pressed";
        public const string SPECIAL_LEVEL_POPUP_SHOWN = "special_level_popup_shown";

        /// <summary>
        /// Name and value differ here too: the value ends in popup and has no shown suffix.
        /// </summary>
        public const string FORCE_UPGRADE_SHOWN = "forced_upgrade_popup";

        public const string PUSH_NOTIFICATIONS_ACCEPTED_IOS = "push_notifications_accepted_ios";
        public const string NEW_GAME_INSTALLATION = "new_game_installation";
        public const string SESSION_LENGTH = "session_length";
        /// <summary>
        /// Screen views and button selections are sent as uiscreen and uiselect, so UI_BUTTON maps
        /// to the select event rather than to a button-named one.
        /// </summary>
        public const string UI_SCREEN = "uiscreen";
        public const string UI_BUTTON = "uiselect";
        public const string IMAGE_OVER_SIZE_LIMIT = "imageOverSizeLimit";
        public const string AD_INTERSTITIAL_DISPLAYED = "ad_interstitial_displayed";
        public const string AD_INTERSTITIAL_SHOW_FAILED = "ad_interstitial_show_failed";
        public const string AD_INTERSTITIAL_NOT_LOADED = "ad_interstitial_not_loaded";
        public const string AD_REWARD_DISPLAYED = "ad_reward_displayed";
        public const string AD_INTERSTITIAL_CLOSED = "ad_interstitial_closed";

        public const string AD_INTERSTITIAL_CLICKED = "ad_interstitial_clicked";
        public const string AD_REWARD_CLOSED = "ad_reward_closed";
        public const string AD_REWARD_REWARDED = "ad_reward_rewarded";
        public const string AD_REWARD_SKIPPED = "ad_reward_skipped";
        public const string AD_REWARD_FAILED = "ad_reward_failed";
        public const string AD_BANNER_CLICKED = "ad_banner_clicked";
        public const string AD_VIDEO_CONTINUE = "ad_video_continue";
        public const string NO_ADS_PRESSED = "no_ads_pressed";

        public const string AD_PLAYABLE_REWARDED = "ad_playable_rewarded";
        public const string AD_PLAYABLE_FAILED = "ad_playable_failed";
        public const string AD_PLAYABLE_CLOSED = "ad_playable_closed";
        public const string AD_PLAYABLE_DISPLAYED = "ad_playable_displayed";

        public const string AD_ATTRIBUTION = "adAttribution";
        public const string AD_ATTRIBUTION_ANON_PLAYER = "adAttributionAnonPlayer";
        public const string TUTORIAL_PLAYED = "tutorial_played";

        public const string APPSFLYER_PRODUCT_PURCHASED = "appsflyer_product_purchased";
        public const string PURCHASED_PRODUCT = "purchased_product";
        public const string KANGA_PURCHASE_SPEND = "kanga_purchase_spend";

        public const string EVERYPLAY_REPLAY_MOMENT_CLICKED = "replay_moment_clicked";
        public const string EVERYPLAY_MOMENT_SHARED = "replay_moment_shared";

        public const string GAME_OVER = "game_over";
        public const string ADVENTURE_RETRY = "adventure_retry";
        public const string ADVENTURE_HOME = "adventure_home";
        public const string ADVENTURE_NEXT = "adventure_next";

        public const string LEVEL_SKIPPED = "level_skipped";

        public const string ADVENTURE_PRESSED = "adventure_pressed";

        public const string FACEBOOK_LOGIN_SUCCESS = "facebook_login_success";
        public const string FACEBOOK_LOGIN_FAIL = "facebook_login_fail";

        public const string MOMENT_SHARED = "moment_shared";
        public const string AMBIENT_VIDEO_CLICK = "ambient_video_clicked";
        /// <summary>
        /// The members in this group use their own wording, while the values use a different
        /// prefix; copy the value from here rather than rebuilding it from the member name.
        /// </summary>
        public const string BANNER_ADD_CLICK = "ellavio_banner_clicked";
        public const string ELLAVIO_INTERSITIAL_DISPLAYED = "ellavio_intersitial_displayed";
        public const string ELLAVIO_INTERSITIAL_CLICKED = "ellavio_intersitial_clicked";
        public const string ELLAVIO_INTERSITIAL_CLOSED = "ellavio_intersitial_closed";

        public const string NATIVE_RATEAPP_SHOW = "native_rateapp_show";
        public const string RATE_US_PRESSED = "rate_us_pressed";

        public const string COMPETITION_ACKNOWLEDGED = "competition_acknowledged";
        public const string COMPETITION_PICKED_TEAM = "competition_picked_team";
        public const string COMPETITION_STATS_PRESSED = "competition_stats_pressed";
        public const string COMPETITION_PRIZE_CLAIMED = "competition_prize_claimed";
        public const string COMPETITION_PERSONAL_GOAL_ACHIEVED = "competition_personal_goal_achieved";
        public const string DOUBLE_XP_DISPLAYED = "double_xp_displayed";
        public const string DOUBLE_XP_ACCEPTED = "double_xp_accepted";
        public const string PRIZE_AWARDED = "prize_awarded";
        public const string PRIZE_REROLL = "prize_reroll";

        public const string COSMETICS_PRESSED = "cosmetics_pressed";
        /// <summary>
        /// The value is spelled costmetics, unlike its member name; changing it would record later
        /// changes under a new event name, separate from the data already sent.
        /// </summary>
        public const string COSMETICS_CHANGED = "costmetics_changed";

        public const string VIDEO_TO_LEVEL_UP_OFFERED = "video_to_level_up_offered";
        public const string VIDEO_TO_LEVEL_UP_ACCEPTED = "video_to_level_up_accepted";

        public const string SPECIAL_OFFER_POPUP = "special_offer_popup";

        public const string FREE_PRIZE_COLLECTED = "free_prize_collected";
        public const string ITEM_EQUIPPED = "item_equipped";

        public const string EMAIL_FEEDBACK_CLICKED = "email_feedback_clicked";
        public const string FACEBOOK_CLICKED = "facebook_clicked";
        public const string TWITTER_CLICKED = "twitter_clicked";
        public const string SOUND_TOGGLED = "sound_toggled";
        public const string HAPTIC_TOGGLED = "haptic_toggled";
        public const string MUSIC_TOGGLED = "music_toggled";
        public const string SFX_TOGGLED = "sfx_toggled";

        public const string GDPR_POPUP_SHOWN = "gdpr_popup_shown";
        public const string GDPR_LINK_PRESSED = "gdpr_link_pressed";
        public const string GDPR_NO_THANKS_PRESSED = "gdpr_no_thanks_pressed";
        public const string GDPR_I_AGREE_OK_PRESSED = "gdpr_I_agree_ok_pressed";
        /// <summary>
        /// From here to the end of the GDPR group the members are static fields, not const: they
        /// are read at run time, can be reassigned by any code, and cannot be used as switch case
        /// labels or attribute arguments, whereas const values are copied into the calling code
        /// when it compiles.
        /// </summary>
        public static string GDPR_COMPLETE = "gdpr_complete";
        public static string GDPR_LEARN_MORE = "gdpr_learn_more";
        public static string GDPR_AWESOME = "gdpr_awesome";
        public static string GDPR_CONSENT_GENERIC = "gdpr_consent_generic";
        public static string GDPR_CONSENT_GENERIC_CHANGED = "gdpr_consent_generic_changed";
        public static string GDPR_CONSENT_SETTINGS = "gdpr_consent_settings";
        public static string GDPR_CONSENT_SETTINGS_CHANGED = "gdpr_consent_settings_changed";
        public static string GDPR_INTERRUPTING_POPUP = "gdpr_interrupting_popup";
        
        public const string VIP_PRESSED = "vip_pressed";
        public const string VIP_SHOWN = "vip_shown";
        public const string VIP_BOOT_BUTTON_PRESSED = "vip_boot_button_pressed";
        public const string VIP_BOOT_SHOWN = "vip_boot_shown";
        public const string VIP_IN_GAME_POPUP = "vip_in_game_popup";

        public const string MISSION_SWAP = "mission_swap";
        public const string MISSION_COMPLETE = "mission_complete";
        public const string MULTI_PRIZE_AWARDED = "multi_prize_awarded";
        public const string TRAVEL_TO_WORLD = "travel_to_world";

        public const string AR_GAME_OVER_STATS = "ar_game_over_stats";
        public const string AR_GAME_STARTED = "ar_game_started";
        public const string AR_PRESSED = "ar_pressed";
        public const string AR_NEXT_OPTION = "ar_next_option";
        public const string AR_LOST_CONNECTION = "ar_lost_connection";

        public const string USERNAME_CHANGED = "username_changed";
        public const string SETTINGS_PRESSED = "settings_pressed";
        public const string VIDEO_FOR_COINS = "video_for_coins";

        /// <summary>
        /// Both spin events use the spelling gatcha in member and value alike; callers refer to the
        /// member, so the two stay in step.
        /// </summary>
        public const string GATCHA_SPIN = "gatcha_spin";
        public const string GATCHA_RESPIN = "gatcha_respin";
    }	
}
