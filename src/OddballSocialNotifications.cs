/// <summary>
/// The friend notifications of the social manager; made with the manager it serves.
/// </summary>
public class OddballSocialNotifications
{
    private readonly OddballSocialManager m_manager;

    public OddballSocialNotifications(OddballSocialManager manager)
    {
        m_manager = manager;
    }
}
