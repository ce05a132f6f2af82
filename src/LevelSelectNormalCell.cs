/*
 * Standard level cell. Configure reuses the base label and state, then looks for the level's track
 * thumbnail. It first tries a bundled resource named by a hash of the image URL, and otherwise
 * makes a tagged web request, then fits the texture into m_idealSize. The state hooks replace the
 * label with the plain level number and play a named animation. OnPressed opens the game screen
 * for an unlocked or completed level; for any other state it calls the Android helper, and that
 * helper's callback saves the level as unlocked.
 */
using UnityEngine;
using JSON;
using LooperServerObject;
using Core.Utils;
using Core.XP;
using UI;

public class LevelSelectNormalCell : LevelSelectCellBase
{
    private const string ANIM_LOCKED = "Locked";
    private const string ANIM_UNLOCKED = "Unlocked";
    private const string ANIM_COMPLETE = "Complete";
    /// <summary>
    /// Level number used as the sub key when the unlocked state is saved; it is set in Configure.
    /// </summary>
    int m_unlockLevelNumber;

    [SerializeField]
    private UnityEngine.UI.RawImage m_rawLevelImage;

    [SerializeField]
    private RectTransform m_idealSize;


    protected override void SetLocked()
    {
        base.SetLocked();
        // Animations play only while the object is active in the hierarchy; an inactive cell skips
        // them and relies on OnEnable running SetState again.
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            m_anim.PlayAnimation(ANIM_LOCKED);
        }
    }

    public override void Configure(int worldIndex, int levelNumber, bool hasUnlockedAllLevels)
    {
        base.Configure(worldIndex, levelNumber, hasUnlockedAllLevels);
        m_levelNumber.alignment = TextAnchor.MiddleLeft;
        //转换url为hashcode的字符串
        m_unlockLevelNumber = levelNumber;
        LooperServerObject.Level level = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevel(levelNumber);
        // With no level or no track info, Configure stops here, and the raw image keeps whatever
        // texture it already had.
        if (level == null) return;
        LooperServerObject.LevelBezierInfo levelBezierInfo = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelBezierInfo(level.levelResourceID);
        if (levelBezierInfo == null) return;
        string imageUrl = "http://cdn.levels.example/" + levelBezierInfo.imageUrl;
        // The name is the 64-bit hash of the full URL written as a decimal string, so a bundled
        // thumbnail must be named the same way to be found.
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

            // The network request is made only when there is no bundled texture and the track has
            // a non-empty image URL.
            if (!string.IsNullOrEmpty(levelBezierInfo.imageUrl))
            {
                //加载网络缩略图

                //需要取消上一个请求
                WebImage.CancelRequest(GetInstanceID().ToString());
                // The same instance-ID string tags both the cancel and the new request, so
                // reconfiguring this cell cancels the request it made before.
                ImageRequest(imageUrl, ImageSuccessCallback, ImageFailedCallback, null, GetInstanceID().ToString());
            }
        }

    }


    /// <summary>
    /// 根据图片等比缩放
    /// </summary>
    private void Scale()
    {
        // Fits the texture inside m_idealSize and keeps its aspect ratio. For a 200x100 texture in
        // a 300x300 box, the aspect ratio is 2 and 300*2=600 is over 300, so the size becomes
        // 300x150.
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
        m_rawLevelImage.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// The texture is assigned before Scale runs because Scale reads the size from mainTexture.
    /// </summary>
    private void SetImageTexture(Texture2D texture)
    {
        m_rawLevelImage.texture = texture;
        Scale();
    }
    private void ImageSuccessCallback(WebImage.ServerImage serverImage)
    {
        SetImageTexture(serverImage.texture);
    }

    private void ImageFailedCallback(string error)
    {
    }



    protected override void SetUnlocked()
    {
        base.SetUnlocked();

        // Unlocked and completed cells replace the rich-text label with the one-based number, so
        // level index 4 shows 5; locked cells keep the label set in Configure.
        m_levelNumber.text = (m_level + 1).ToString();
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            m_anim.PlayAnimation(ANIM_UNLOCKED);
        }
    }

    protected override void SetComplete()
    {
        base.SetComplete();
        
        m_levelNumber.text = (m_level + 1).ToString();
        if (m_anim != null && gameObject.activeInHierarchy)
        {
            m_anim.PlayAnimation(ANIM_COMPLETE);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnPressed()
    {
        // Only UNLOCKED and COMPLETED start play; the same level index goes to both LevelManager
        // and the game screen.
        if (m_levelState == BucketProgress.LevelState.UNLOCKED || m_levelState == BucketProgress.LevelState.COMPLETED)
        {
           
            //调用安卓端点击事件
            MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100");


            Core.Audio.AudioManager.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2, 1f);

            GameplayScreen gScreen = (GameplayScreen)LooperScreenManager.PushScreen(LooperScreenManager.Screen.GAME_SCREEN);

            LooperServerObject.Level level = LevelManager.Instance.GetLevel(m_level);
            gScreen.Configure(m_level, level);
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
                // The callback calls SetUnlocked directly instead of SetState, and Save is called
                // only after the level_state value has been set.
                SetUnlocked();

                SaveDataManager.Instance.Save();

            });
        }
    }
}
