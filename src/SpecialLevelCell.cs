/*
 * Level cell for a world's special level. It shares the base Configure and the normal cell's
 * thumbnail loading, but overrides SetState so the AVAILABLE_LOCKED state gets its own look. It
 * shows a prize badge whose text depends on which XP items are still locked, and it shows or hides
 * the preview image according to the game settings. Pressing the cell plays the level when
 * unlocked or complete. For AVAILABLE_LOCKED it opens a SpecialLevelPopUp, whose callback saves
 * the unlock and starts the level; otherwise it calls the Android helper, whose callback saves the
 * level as unlocked.
 */
using Core.Audio;
using Core.Localisation;
using LooperServerObject;
using Core.Utils;
using Core.XP;
using UnityEngine;
using UI.Popups;
using UnityEngine.UI;

public class SpecialLevelCell : LevelSelectCellBase
{
    private const string ANIM_SPECIALCOMPLETE = "SpecialComplete";
    private const string ANIM_SPECIALLEVELCOMPLETEPREVIEWIMAGE = "SpecialLevelCompletePreviewImage";
    private const string ANIM_SPECIALLOCKED = "SpecialLocked";
    private const string ANIM_SPECIALUNLOCKED = "SpecialUnlocked";
    private const string ANIM_SPECIALUNLOCKING = "SpecialUnlocking";
    private const string ANIM_SPECIALLOCKEDAVAILABLE = "SpecialLockedAvailable";
    private const string ANIM_UNLOCKEDIMAGEPREVIEW = "UnlockedImagePreview";
    private const string ANIM_SPECIALLEVELPREVIEWLOCKEDAVAILABLE = "SpecialLevlPreviewLockedAvailable";



    [SerializeField]
    private GameObject m_specialPrizeGO;
    [SerializeField]
    private Text m_specialPrizeText;

    [SerializeField]
    private RawImage m_rawLevelImage;

    [SerializeField]
    private RectTransform m_idealSize;





    private SpecialLevelPopUp m_specialLevelPopUp;


    int m_unlockLevelNumber;
    /// <summary>
    /// Zero-based world index as text: world index 2 gives "2", unlike the incremented number in
    /// the locked label.
    /// </summary>
    string m_worldNumberText;

    public override void Configure(int worldIndex, int levelNumber, bool hasUnlockedAllLevels)
    {

        m_levelNumber.text = "<size=700>" + (worldIndex + 1) + "</size>" + "\n<color=yellow>看视频可提前解锁</color>";

        // The world index as a string is the label that SetUnlocked and SetComplete display; it
        // is set first because base Configure calls SetState.
        m_worldNumberText = worldIndex.ToString();
        base.Configure(worldIndex, levelNumber, hasUnlockedAllLevels);
        
        
        

        m_unlockLevelNumber = levelNumber;
        m_levelNumber.alignment = TextAnchor.MiddleCenter;
        m_levelNumber.lineSpacing = 0.5f;

        

        LooperServerObject.Level level = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevel(levelNumber);
        // As in the normal cell, a missing level or missing track info ends Configure before any
        // thumbnail is loaded.
        if (level == null) return;
        LevelBezierInfo levelBezierInfo = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelBezierInfo(level.levelResourceID);
        if (levelBezierInfo == null) return;
        string imageUrl = "http://cdn.levels.example/" + levelBezierInfo.imageUrl;
        // The bundled thumbnail is looked up under BezierServerTracks by the decimal form of the
        // URL's 64-bit hash.
        string imagename = WebImage.GetHashCodeInt64(imageUrl).ToString();

        //本地查找默认缩略图
        Texture2D localTexture = Resources.Load<Texture2D>("BezierServerTracks/" + imagename);

        if (localTexture != null)
        {
            //使用本地缩略图
            SetImageTexture(localTexture);
        }
        else
        {

            if (!string.IsNullOrEmpty(levelBezierInfo.imageUrl))
            {
                //加载网络缩略图

                //需要取消上一个请求
                WebImage.CancelRequest(GetInstanceID().ToString());
                // Both the cancel and the new request use this cell's instance ID as the tag, so a
                // new Configure cancels the request this cell made before.
                ImageRequest(imageUrl, ImageSuccessCallback, ImageFailedCallback, null, GetInstanceID().ToString());
            }
        }
    }

    private void ImageSuccessCallback(WebImage.ServerImage serverImage)
    {
        SetImageTexture(serverImage.texture);
    }

    private void ImageFailedCallback(string error)
    {
    }


    /// <summary>
    /// 根据图片等比缩放
    /// </summary>
    private void Scale()
    {
        // Same fit-to-box math as the normal cell. A 100x200 texture in a 300x300 box gives an
        // aspect ratio of 0.5 and a size of 150x300.
        double textureWidth = m_rawLevelImage.mainTexture.width;
        float textureHeight = m_rawLevelImage.mainTexture.height;
        double aspectRatio = textureWidth / textureHeight;
        float idealWidth = m_idealSize.rect.width;
        float idealHeight = m_idealSize.rect.height;
        double widthAtIdealHeight = idealHeight * aspectRatio;


        if (widthAtIdealHeight <= idealWidth)
        {
            ResizeRect((float)widthAtIdealHeight, idealHeight);
        }
        else
        {
            //按照size 大小等比缩放
            double heightAtIdealWidth = idealWidth / aspectRatio;
            ResizeRect(idealWidth, (float)heightAtIdealWidth);
        }
    }



    /// <summary>
    /// 调整大小
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    private void ResizeRect(float width, float height)
    {
        // sizeDelta equals the final size only when the RectTransform's anchors meet at one point;
        // with stretched anchors it is added to the anchored area.
        m_rawLevelImage.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    private void SetImageTexture(Texture2D texture)
    {
        // Unlike the normal cell, a missing raw image is tolerated here, and the texture is simply
        // not applied.
        if (m_rawLevelImage != null)
        {
            m_rawLevelImage.texture = texture;
            Scale();
        }

    }

    /// <summary>
    /// The base three-way mapping is replaced so that AVAILABLE_LOCKED gets its own look.
    /// </summary>
    protected override void SetState()
    {




        RefreshAppearance();
    }

    /// <summary>
    /// Besides answering whether a prize can be given, this writes the prize text as a side effect.
    /// Locked items in the rarities listed by specialLevelGiveAwayRarityCodes are checked first and
    /// give the rare text. Otherwise any locked item at all gives the common text. When every item
    /// is unlocked, the text is left as it was and false is returned.
    /// </summary>
    private bool CanGiveAwayFreePrize()
    {
        LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
        int numItemsLeftToUnlock = Core.Utils.MonoSingleton<XPManager>.Instance.GetNumOfItemsInRarityLeftToUnlock(gameSettings.specialLevelGiveAwayRarityCodes);
        if (numItemsLeftToUnlock > 0)
        {
            m_specialPrizeText.text = TextManager.Get("SpecialLevelCell.RareOrLegendary");
            return true;
        }

        if (!Core.Utils.MonoSingleton<XPManager>.Instance.HasUnlockedAllItems())
        {
            m_specialPrizeText.text = TextManager.Get("SpecialLevelCell.Common");
            return true;
        }
        return false;
    }

    private void RefreshAppearance()
    {
        switch (m_levelState)
        {
            case BucketProgress.LevelState.LOCKED:
                SetLocked();
                break;
            case BucketProgress.LevelState.UNLOCKED:
                SetUnlocked();
                break;
            case BucketProgress.LevelState.COMPLETED:
                SetComplete();
                break;
            case BucketProgress.LevelState.AVAILABLE_LOCKED:
                SetLockedAvailable();
                break;
            default:
                SetLocked();
                break;
        }


        // The final say on preview visibility belongs to showSpecialLevelPreviewImage; a hook's
        // choice to show the image stands only when that setting is on.
        if (!LooperGameSettingsManager.Instance.GetGameSettings().showSpecialLevelPreviewImage)
            m_rawLevelImage.gameObject.SetActive(false);

    }

    protected override void SetLocked()
    {
        // A locked cell never shows the preview image, whatever the settings, but it can still
        // show the prize badge.
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            m_anim.PlayAnimation(ANIM_SPECIALLOCKED);
        }
        m_specialPrizeGO.SetActive(CanGiveAwayFreePrize());
        m_rawLevelImage.gameObject.SetActive(false);
    }

    protected void SetLockedAvailable()
    {

        // The settings are read once here and decide both the animation and the image visibility,
        // so the two always match.
        LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            if (settings.showSpecialLevelPreviewImage)
            {
                m_anim.PlayAnimation(ANIM_SPECIALLEVELPREVIEWLOCKEDAVAILABLE);
            }
            else
            {
                m_anim.PlayAnimation(ANIM_SPECIALLOCKEDAVAILABLE);
            }

        }
        // The prize badge can show in both locked looks and in the unlocked look; only the
        // complete look hides it.
        m_specialPrizeGO.SetActive(CanGiveAwayFreePrize());

        if (settings.showSpecialLevelPreviewImage)
            m_rawLevelImage.gameObject.SetActive(true);
        else
            m_rawLevelImage.gameObject.SetActive(false);

    }



    protected override void SetUnlocked()
    {
        m_levelNumber.text = m_worldNumberText;
        LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        if (m_anim != null && gameObject.activeInHierarchy)
        {
            if (settings.showSpecialLevelPreviewImage)
            {
                m_anim.PlayAnimation(ANIM_UNLOCKEDIMAGEPREVIEW);
            }
            else
            {
                m_anim.PlayAnimation(ANIM_SPECIALUNLOCKED);
            }

        }
        m_specialPrizeGO.SetActive(CanGiveAwayFreePrize());

        if (settings.showSpecialLevelPreviewImage)
            m_rawLevelImage.gameObject.SetActive(true);
        else
            m_rawLevelImage.gameObject.SetActive(false);
    }

    protected override void SetComplete()
    {
        m_levelNumber.text = m_worldNumberText;

        LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            if (settings.showSpecialLevelPreviewImage)
            {
                m_anim.PlayAnimation(ANIM_SPECIALLEVELCOMPLETEPREVIEWIMAGE, null);
            }
            else
            {
                m_anim.PlayAnimation(ANIM_SPECIALCOMPLETE, null);
            }
        }
        // A completed special level always hides the badge without calling CanGiveAwayFreePrize,
        // so the prize text stays as it was.
        m_specialPrizeGO.SetActive(false);

        if (settings.showSpecialLevelPreviewImage)
            m_rawLevelImage.gameObject.SetActive(true);
        else
            m_rawLevelImage.gameObject.SetActive(false);
    }


    public override void OnPressed()
    {
        // There are three outcomes: play now, ask through the popup, or call the Android helper
        // with code "200" and wait for its callback.
        if (m_levelState == BucketProgress.LevelState.UNLOCKED || m_levelState == BucketProgress.LevelState.COMPLETED)
        {
            PlayLevel();
        }
        else if (m_levelState == BucketProgress.LevelState.AVAILABLE_LOCKED)
        {
            // UnlockSpecialLevel is passed to the popup as its callback, and Init then receives
            // the world index and the level number.
            m_specialLevelPopUp = PopupBase.ShowPopup<SpecialLevelPopUp>(SpecialLevelPopUp.PREFAB_NAME, UnlockSpecialLevel);
            m_specialLevelPopUp.Init(m_worldIndex, m_level);
        }
        else
        {
            //调用安卓端的广告观看
            MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("200", (msg) =>
            {
                //安卓端广告回调函数，用来解锁
                m_levelState = BucketProgress.LevelState.UNLOCKED;


                //保存完成状态
                SaveDataManager.SetInt("level_state", m_unlockLevelNumber.ToString(), (int)BucketProgress.LevelState.UNLOCKED);

                // After the level_state entry for this level number is set to UNLOCKED,
                // SetUnlocked refreshes the cell directly instead of RefreshAppearance, and Save
                // is called last.
                SetUnlocked();

                SaveDataManager.Instance.Save();

            });
        }
    }

    /// <summary>
    /// Records the level as available-unlocked through LooperSaveManager, switches the cell to its
    /// unlocked look and then starts the level.
    /// </summary>
    public void UnlockSpecialLevel(int code)
    {
        LooperSaveManager.SetSpecialLevelAvailableUnLocked(m_level);

        m_levelState = BucketProgress.LevelState.UNLOCKED;
        // The look is refreshed before PlayLevel pushes the game screen, so the cell already shows
        // the unlocked state.
        RefreshAppearance();

        PlayLevel();
    }

    private void PlayLevel()
    {
        Core.Audio.AudioManager.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2, 1f);
        
                GameplayScreen gScreen = (GameplayScreen)LooperScreenManager.PushScreen(LooperScreenManager.Screen.GAME_SCREEN);
        
                LooperServerObject.Level level = LevelManager.Instance.GetLevel(m_level);
                gScreen.Configure(m_level, level, true);
            
    }
}
