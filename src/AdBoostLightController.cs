/*
 * Animates the bulbs around the wheel in two shows driven from FixedUpdate. The spin show keeps
 * four bulbs lit in the lights ring and steps them one slot toward lower indices every
 * lightMoveInterval, wrapping at zero. The reward show blinks four quadrant groups and the globe
 * glow every 0.2 seconds. Both shows share lightMoveTimer, and ResetLights turns every bulb off
 * and stops both; StartSpinLights resets first, so it never leaves the reward show running.
 */
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core;

public class AdBoostLightController : MonoBehaviour
{
	public GameObject glowGlobe;
	public GameObject glowArrow;

    public List<GameObject> lights;

    public List<GameObject> upperLeftLights;
    public List<GameObject> lowerLeftLights;
    public List<GameObject> upperRightLights;
    public List<GameObject> lowerRightLights;

    bool spinLightShowStarted = false;
    bool rewardLightShowStarted = false;

    /// <summary>
    /// These are the start slots of the four lit bulbs, spaced around the ring. lights must hold at
    /// least 18 entries for index 17, and ResetLights restores these values.
    /// </summary>
    private int firstLightIndex = 3;
    private int secondLightIndex = 8;
    private int thirdLightIndex = 12;
    private int fourthLightIndex = 17;

    float lightMoveTimer = 0.0f;
    /// <summary>
    /// The number of seconds between lightbulb moves.
    /// </summary>
    float lightMoveInterval = 0.1f;

    // Use this for initialization
	void Start ()
    {
        SetLightsOff();	
	}
	
    void FixedUpdate()
    {
        if( spinLightShowStarted == true)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the timer grows by
            // one physics step per call.
            lightMoveTimer += Time.deltaTime;

            if ( lightMoveTimer >= lightMoveInterval)
            {
                MoveLights();
                // The timer is set to zero rather than reduced by the interval, so any overshoot
                // is dropped and there is at most one move per call.
                lightMoveTimer = 0.0f;
            }
        }

        if( rewardLightShowStarted == true )
        {
            lightMoveTimer += Time.deltaTime;

            // The reward blink uses a fixed 0.2 second period, twice the default spin interval.
            if ( lightMoveTimer >= 0.2f )
            {
                UpdateRewardLightShow();

                lightMoveTimer = 0.0f;
            }
        }
    }

    void SetLightsOff()
    {
        if (glowGlobe != null)
        {
            glowGlobe.SetActive(false);
        }

        if (glowArrow != null)
        {
            glowArrow.SetActive(false);
        }

    	if ( lights != null )
        {
            for( int i=0; i < lights.Count; ++i )
            {
                lights[i].SetActive( false );
            }
        }

        if ( upperLeftLights != null )
        {
            for( int i=0; i < upperLeftLights.Count; ++i )
            {
                upperLeftLights[i].SetActive( false );
            }
        }
        if ( upperRightLights != null )
        {
            for( int i=0; i < upperRightLights.Count; ++i )
            {
                upperRightLights[i].SetActive( false );
            }
        }
        if ( lowerLeftLights != null )
        {
            for( int i=0; i < lowerLeftLights.Count; ++i )
            {
                lowerLeftLights[i].SetActive( false );
            }
        }
        if ( lowerRightLights != null )
        {
            for( int i=0; i < lowerRightLights.Count; ++i )
            {
                lowerRightLights[i].SetActive( false );
            }
        }
    }

    public void ResetLights()
    {
        SetLightsOff();

        // Restoring the start slots makes each new spin show begin from the same four bulbs.
        firstLightIndex = 3;
        secondLightIndex = 8;
        thirdLightIndex = 12;
        fourthLightIndex = 17;

        spinLightShowStarted = false;
        rewardLightShowStarted = false;
    }

	public void StartSpinLights()
	{
        ResetLights();

        spinLightShowStarted = true;

        // ResetLights has just turned every bulb off, so lighting these four leaves exactly four
        // lit.
        GameObject firstLight = lights[ firstLightIndex ];
        GameObject secondLight = lights[ secondLightIndex ];
        GameObject thirdLight = lights[ thirdLightIndex ];
        GameObject fourthLight = lights[ fourthLightIndex ];

        if( firstLight != null && secondLight != null )
        {
            firstLight.SetActive( true );
            secondLight.SetActive( true );
            thirdLight.SetActive( true );
            fourthLight.SetActive( true );

            spinLightShowStarted = true;
        }
	}

    public void StopSpinLights()
    {
        // ResetLights clears both flags, so stopping the spin also ends a running reward show.
        ResetLights();
    }

    public void MoveLights()
    {
        if( lights != null )
        {
            GameObject firstLight = lights[ firstLightIndex ];
            GameObject secondLight = lights[ secondLightIndex ];
            GameObject thirdLight = lights[ thirdLightIndex ];
            GameObject fourthLight = lights[ fourthLightIndex ];

            if( firstLight != null && secondLight != null )
            {
                firstLight.SetActive( false );
                secondLight.SetActive( false );
                thirdLight.SetActive( false );
                fourthLight.SetActive( false );
            }

            // Each lit bulb moves one slot toward lower indices, and an index below zero wraps to
            // the last bulb. With 20 lights, index 0 becomes 19, and the spacing between the four
            // stays the same.
            --firstLightIndex;
            --secondLightIndex;
            --thirdLightIndex;
            --fourthLightIndex;

            if( firstLightIndex < 0  ) firstLightIndex = lights.Count - 1;
            if( secondLightIndex < 0 ) secondLightIndex  = lights.Count - 1;
            if( thirdLightIndex < 0 ) thirdLightIndex  = lights.Count - 1;
            if( fourthLightIndex < 0 ) fourthLightIndex  = lights.Count - 1;

            firstLight = lights[ firstLightIndex ];
            secondLight = lights[ secondLightIndex ];
            thirdLight = lights[ thirdLightIndex ];
            fourthLight = lights[ fourthLightIndex ];

            if( firstLight != null && secondLight != null )
            {
                firstLight.SetActive( true );
                secondLight.SetActive( true );
                thirdLight.SetActive( true );
                fourthLight.SetActive( true );
            }
        }
    }

    public void ShowRewardLights( bool show )
    {
        // Blinking starts whatever the value of show; show only decides the arrow glow.
        rewardLightShowStarted = true;

        if (glowArrow != null)
        {
            glowArrow.SetActive(show);
        }

        // Only the upper-left and lower-right groups are switched on. When the other two are off,
        // as after ResetLights, each toggle in UpdateRewardLightShow swaps which diagonal pair is
        // lit.
        if ( upperLeftLights != null )
        {
            for( int i=0; i < upperLeftLights.Count; ++i )
            {
                upperLeftLights[i].SetActive( true );
            }
        }
        if ( lowerRightLights != null )
        {
            for( int i=0; i < lowerRightLights.Count; ++i )
            {
                lowerRightLights[i].SetActive( true );
            }
        }
    
        if (glowGlobe != null)
        {
            glowGlobe.SetActive(true);
        }
	}

    void UpdateRewardLightShow()
    {
        // Every bulb and the globe flip their own state, so the groups keep the phase that
        // ShowRewardLights gave them.
        if ( upperLeftLights != null )
        {
            for( int i=0; i < upperLeftLights.Count; ++i )
            {
                upperLeftLights[i].SetActive( !(upperLeftLights[i].activeSelf) );
            }
        }
        if ( upperRightLights != null )
        {
            for( int i=0; i < upperRightLights.Count; ++i )
            {
                upperRightLights[i].SetActive( !(upperRightLights[i].activeSelf) );
            }
        }
        if ( lowerLeftLights != null )
        {
            for( int i=0; i < lowerLeftLights.Count; ++i )
            {
                lowerLeftLights[i].SetActive( !(lowerLeftLights[i].activeSelf) );
            }
        }
        if ( lowerRightLights != null )
        {
            for( int i=0; i < lowerRightLights.Count; ++i )
            {
                lowerRightLights[i].SetActive( !(lowerRightLights[i].activeSelf) );
            }
        }
        if (glowGlobe != null)
        {
            glowGlobe.SetActive( !(glowGlobe.activeSelf) );
        }
    }
}
