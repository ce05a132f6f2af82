using Core.Utils;

// Tells the player there is no connection; OK closes it and reports back.
public class PopupNoConnection : PopupBase
{
    public void OnOKPressed()
    {
        Close();
        if (m_callback != null)
        {
            m_callback(0);
        }
    }
}
