/*
 * Drives a tappable drone present that wanders horizontally across the screen by shifting its
 * RectTransform anchors, under a state machine stored in m_state. The state is set from outside
 * through SetState, and OnTapPrize sets it to Idle. UpdatePresent moves the drone each frame and
 * also changes the state itself. PlayDroneFlyingSFX keeps at most one looping flying sound per
 * drone. Initialise, OnEnable, OnDisable, OnDestroy, the exit states and OnVideoWatchStart all
 * start or stop that sound.
 */
using System;
using UnityEngine;

public class IVIPresent : FairiePresent
{
	public bool ShowSuperchargerText { get; set; }

	private static readonly float DroneFlyingVolume = 0.05f;

	private IVIState m_state;

	private AudioSource DroneFlyingSFX { get; set; }

	public void SetState( IVIState state )
	{
		m_state = state;
	}
	
	public override void Initialise( FairieManager manager, int sector, float aliveTime )
	{
		// The aliveTime argument is ignored; float.MaxValue is passed to the base instead.
		base.Initialise( manager, sector, float.MaxValue );
		ClickerAnalytics.Instance.ReportCTAEvent( cta: true, adNetwork: "Drone IVI", section: "IVI", type: "Premium" );

		Animation.Play( WalkAnimation );
		PlayDroneFlyingSFX( true );
	}

	public override void UpdatePresent()
	{
		if( m_prizeEnabled == true )
		{
			m_currentTimer += Time.deltaTime;

			// Reaching the timer only switches the state to Leaving; movement resumes on the next
			// frame.
			if( m_currentTimer >= AliveTime && m_state == IVIState.Alive )
			{
				m_state = IVIState.Leaving;
			}
			else
			{
				if( m_state == IVIState.Alive )
				{
					RectTransform rectTransform = transform as RectTransform;
					if( rectTransform != null )
					{
						// Direction is the sign of the current leg, e.g. start 0.2 and target 0.6
						// give +1, so the drone moves right.
						float direction = Mathf.Sign( m_targetAnchor - m_startAnchor );
						float move = direction * Speed * Time.deltaTime;

						rectTransform.anchorMin = rectTransform.anchorMin.SetX( rectTransform.anchorMin.x + move );
						rectTransform.anchorMax = rectTransform.anchorMax.SetX( rectTransform.anchorMax.x + move );

						// Once the drone has travelled farther than the leg length, a new target
						// is drawn from the range narrowed by |InitialAnchor| at each end.
						if( Mathf.Abs( rectTransform.anchorMin.x - m_startAnchor ) > Mathf.Abs( m_targetAnchor - m_startAnchor ) )
						{
							m_startAnchor = rectTransform.anchorMin.x;
							m_targetAnchor = UnityEngine.Random.Range( MinAnchor + Mathf.Abs( InitialAnchor ), MaxAnchor - Mathf.Abs( InitialAnchor ) );

							int retry = 0;
							// Up to 20 redraws try for a target at least 2 * Speed away; after
							// that the last draw is kept even if it is close.
							while( Mathf.Abs( m_targetAnchor - m_startAnchor ) < ( 2f * Speed ) && retry < 20 )
							{
								retry++;
								m_targetAnchor = UnityEngine.Random.Range( MinAnchor + Mathf.Abs( InitialAnchor ), MaxAnchor - Mathf.Abs( InitialAnchor ) );
							}
						}

						// Setting localScale.x to ±1 mirrors the drone so it faces its direction
						// of travel.
						float scale = ( direction != 0f ) ? direction : 1f;
						rectTransform.localScale = rectTransform.localScale.SetX( scale );
					}
				}
				else if( m_state == IVIState.Leaving )
				{
					// Leaving ignores the target and always moves left, then becomes Left once
					// anchorMin.x passes -2 * MinAnchor.
					m_targetAnchor = MinAnchor * 2f;

					RectTransform rectTransform = transform as RectTransform;
					if( rectTransform != null )
					{
						float move = Speed * Time.deltaTime;

						rectTransform.anchorMin = rectTransform.anchorMin.SetX( rectTransform.anchorMin.x - move );
						rectTransform.anchorMax = rectTransform.anchorMax.SetX( rectTransform.anchorMax.x - move );

						rectTransform.localScale = rectTransform.localScale.SetX( -1f );
						if( rectTransform.anchorMin.x < -MinAnchor * 2f )
						{
							m_state = IVIState.Left;
						}
					}
				}
				else if( m_state == IVIState.Left )
				{
					KillNoAnimation();
					PlayDroneFlyingSFX( false );
				}
				else if( m_state == IVIState.Kill )
				{
					// Moving to Done makes the kill, the mission count and the explosion sound
					// happen only once.
					Kill( true );
					m_state = IVIState.Done;
					MissionType.Count( MissionType.Measure.DronesShot, 1 );
					PlayDroneFlyingSFX( false );

					SoundManager.Instance.PlaySoundType(ClickerSound.droneExplode, 0.2f, false, false);
				}

				if( DroneFlyingSFX != null )
				{
					RectTransform rectTransform = transform as RectTransform;
					if( rectTransform != null )
					{
						if( rectTransform.anchorMin.x < MinAnchor )
						{
							// Fades the volume near the left edge. For example, with MinAnchor 0.1
							// and x 0.05, the volume is 0.5 * 0.05 = 0.025. Any negative x clamps
							// to silence.
							float volume = rectTransform.anchorMin.x / MinAnchor;
							DroneFlyingSFX.volume = Mathf.Clamp( volume, 0f, 1f ) * DroneFlyingVolume;
						}
					}
				}

				// Do not allow to die if there are no more videos avaible.
				if( !SingletonInstance<AdvertisingManager>.Instance.VideoAvailable && ( m_state == IVIState.Alive ) )
				{
					m_state = IVIState.Leaving;
				}
			}
		}
	}

	private void OnEnable()
	{
		PlayDroneFlyingSFX( true );
	}

	private void OnDisable()
	{
		PlayDroneFlyingSFX( false );
	}

	private void PlayDroneFlyingSFX( bool play )
	{
		// Starting requires an active object and no held source, so calls from both Initialise and
		// OnEnable give a single loop.
		if( play && this.gameObject.activeInHierarchy )
		{
			if( DroneFlyingSFX == null )
			{
				DroneFlyingSFX = SoundManager.Instance.PlaySoundType( ClickerSound.droneFlying, loop: true, target: DroneFlyingVolume );
			}
		}
		else if( !play )
		{
			// Guards the stop call for when no SoundManager instance exists.
			if( SoundManager.Instance != null )
			{
				SoundManager.Instance.StopSound( ClickerSound.droneFlying );
			}
			if( DroneFlyingSFX != null )
			{
				DroneFlyingSFX.volume = 0f;
			}
			// Clearing the reference lets a later play request start a fresh loop.
			DroneFlyingSFX = null;
		}
	}

	private void OnDestroy()
	{
		PlayDroneFlyingSFX( false );
	}

	public void EnableDeathParticles()
	{
		string superChargerText = string.Empty;

		// Without the flag, the particles get an empty caption.
		if( ShowSuperchargerText == true )
		{
			superChargerText = LocalizationManager.Instance.GetLocalizedText( "Video_Drone_UltraMegaSuperCharger", "UltraMega SuperCharger!" );
		}
		Manager.CreateParticles( ClickerConstants.Prize.Video, Manager.HitParticleTemplates, ParticlesLocator, SectorIndex, superChargerText );
	}

	public override void OnTapPrize()
	{
		if( m_state == IVIState.Alive || m_state == IVIState.Leaving )
		{
			// UpdatePresent has no Idle branch, so the drone neither moves nor times out in this
			// state.
			m_state = IVIState.Idle; // Prevent shooting and freeze in place whilst popup is open.
			MissionType.Count( MissionType.Measure.DroneTaps, 1 );

			SingletonInstance<IviPopup>.Instance.SetIviPresent( this );
			SingletonInstance<IviPopup>.Instance.ShowIviPopup();
		}
	}
		
	protected override Transform GetLocator( int sector )
	{
		// The sector argument is unused; every drone uses the single Sector's IviLocator.
		return SingletonInstance<Sector>.Instance.IviLocator;
	}

	public void OnVideoWatchStart()
	{
		PlayDroneFlyingSFX( false );
	}
}
