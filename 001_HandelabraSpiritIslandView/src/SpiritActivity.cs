/*
 * Tracks one spirit's activity level, which starts at zero and never goes below it.
 */
using System;

public class SpiritActivity
{
	public string spiritIdentifier { get; private set; }
	public int activityLevel { get; private set; }

	public SpiritActivity( string spiritIdentifier )
	{
		this.spiritIdentifier = spiritIdentifier;
		this.activityLevel = 0;
	}

	public void AdjustActivityLevel( int amount )
	{
		this.activityLevel = this.activityLevel + amount;
		// Negative amounts clamp at zero: level 2 adjusted by -5 gives 0, not -3.
		this.activityLevel = Math.Max( 0, this.activityLevel );
	}

}
