using System.Collections;
using UnityEngine;

/// <summary>
/// A prize that flies over the sector until it is tapped, shot down or gone. Initialise puts it under
/// its locator at its initial anchor with a first target; each frame runs UpdatePresent while it is
/// there. Kill plays the death animation (the explosion) and removes it once played;
/// KillNoAnimation removes it at once.
/// </summary>
public abstract class FairiePresent : MonoBehaviour
{
    // The death clip's animation event: Unity calls it on the object's scripts as the explosion
    // starts. The Animation stand-in plays no events, so Kill sends it as it plays the clip.
    const string DeathAnimationEvent = "EnableDeathParticles";

    public Animation Animation;
    public string WalkAnimation;
    public string DeathAnimation;
    public Transform ParticlesLocator;

    // Horizontal anchors (fractions of the locator's width) and the speed in anchors per second.
    public float Speed;
    public float MinAnchor;
    public float MaxAnchor;
    public float InitialAnchor;

    protected bool m_prizeEnabled;
    protected float m_currentTimer;
    protected float m_startAnchor;
    protected float m_targetAnchor;

    public float AliveTime { get; protected set; }
    public FairieManager Manager { get; protected set; }
    public int SectorIndex { get; protected set; }

    public virtual void Initialise(FairieManager manager, int sector, float aliveTime)
    {
        Manager = manager;
        SectorIndex = sector;
        AliveTime = aliveTime;
        m_currentTimer = 0f;

        transform.SetParent(GetLocator(sector), false);
        RectTransform rectTransform = transform as RectTransform;
        if (rectTransform != null)
        {
            float width = rectTransform.anchorMax.x - rectTransform.anchorMin.x;
            rectTransform.anchorMin = rectTransform.anchorMin.SetX(InitialAnchor);
            rectTransform.anchorMax = rectTransform.anchorMax.SetX(InitialAnchor + width);
        }
        m_startAnchor = InitialAnchor;
        m_targetAnchor = Random.Range(MinAnchor + Mathf.Abs(InitialAnchor), MaxAnchor - Mathf.Abs(InitialAnchor));
        m_prizeEnabled = true;
    }

    public abstract void UpdatePresent();

    public abstract void OnTapPrize();

    protected abstract Transform GetLocator(int sector);

    void Update()
    {
        UpdatePresent();
    }

    public void Kill(bool animate)
    {
        if (!animate)
        {
            KillNoAnimation();
            return;
        }
        m_prizeEnabled = false;
        Animation.Play(DeathAnimation);
        SendMessage(DeathAnimationEvent, SendMessageOptions.DontRequireReceiver);
        StartCoroutine(DestroyWhenDeathAnimationEnds());
    }

    public void KillNoAnimation()
    {
        m_prizeEnabled = false;
        Destroy(gameObject);
    }

    IEnumerator DestroyWhenDeathAnimationEnds()
    {
        while (Animation.IsPlaying(DeathAnimation))
        {
            yield return null;
        }
        Destroy(gameObject);
    }
}
