/*
 * Builds one animated figure with audio under Container for each valid oddball. It hands out the
 * figure that matches an unlocked oddball's environment and room. Initialise must run before
 * GetResource, which reads the list that Initialise creates. ReturnResource puts a handed-out
 * figure back under Container.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class OddballPool : VisualsPool<OddballPool>
{
	public class OddballVisual
	{
		public GameObject Object { get; set; }
		public Oddball Oddball { get; set; }
	}

	private List<OddballVisual> Visuals { get; set; }

	/// <summary>
	/// Figures from a previous call that are still under Container are destroyed.
	/// </summary>
	public void Initialise ()
	{
		if (Visuals == null)
		{
			Visuals = new List<OddballVisual>();
		}

		// Figures from earlier calls are destroyed and the list is cleared, so a repeat call does
		// not leave duplicates.
		foreach (Transform figure in Container)
			Destroy(figure.gameObject);
		Visuals.Clear();

		List<Oddball> oddballs = OddballManager.Instance.Oddballs;
		for (int i = 0; i < oddballs.Count; ++i)
		{
			Oddball oddball = oddballs[i];
			if (oddball != null && oddball.IsValid)
			{
				OddballVisual visual = new OddballVisual();

				visual.Object = new OddballRigCreationWizard()
					.EnableAnimation()
					.EnableAudio()
					.EnableSpriteOffset(100)
					.Build(Container, oddball.Data.Resource);

				visual.Oddball = oddball;

				Visuals.Add(visual);
			}
		}
	}

	/// <summary>
	/// Returns the first match, or null when no unlocked oddball matches.
	/// </summary>
	public OddballVisual GetResource (int environment, int room)
	{
		for (int i = 0; i < Visuals.Count; ++i)
		{
			OddballVisual visual = Visuals[i];
			if (visual.Oddball.IsUnlocked && visual.Oddball.Data.Environment == environment && (int) visual.Oddball.Data.Room == room)
			{
				return visual;
			}
		}

		return null;
	}


	public void ReturnResource (OddballVisual visual)
	{
		if (visual != null)
		{
			visual.Object.Reparent(Container);
		}
	}
}
