/*
 * Identifiers for the game's sounds, music included, numbered from zero in declaration order.
 */
using UnityEngine;

namespace Sound
{
	public enum GuiSoundTypeEnum
	{
		Music,
		ArrowHit1,
		ArrowHit2,
		ArrowHit3,
		ArrowShot1,
		ArrowShot2,
		ArrowShot3,
		ArrowShotFlame,
		Blop,
		Blop2,
		BurnLoop,
		ButtonDown,
		ButtonDown2,
		ButtonDown3,
		Clock,
		CoinsCollected,
		ElectroLoop,
		ElectroLoop2,
		ElectroLoop3,
		Explosion,
		ExplosionBig,
		GlowCollected,
		LevelDone,
		LevelFail,
		ParticlesHit,
		PowerUp,
		PowerUp2,
		PowerUp3,
		PowerUp4,
		ShowIn,
		ShowIn2,
		ShowIn3,
		ShowIn4,
		SlowmoEnd,
		SlowmoStart,
		Smash1,
		Smash2,
		SmashPorcelain,
		/// <summary>
		/// Stays last, so its value, 38, equals the number of sounds above it; adding a sound
		/// before it shifts it.
		/// </summary>
		LENGTH
	}
}
