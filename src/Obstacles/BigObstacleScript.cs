/*
 * Grows a large obstacle in with a tween, keeps it floating near its spawn point under physics
 * while it spins, and pushes it off-centre when hit. Spawn stores the home position, picks a spin
 * and starts the two-stage scale whose end turns the colliders on. While the state is Spawned,
 * UpdatePos steers velocity toward home and adds torque. The slow-motion start and end sounds are
 * played from Spawn and PlayPickUpSound.
 */
using DG.Tweening;
using Powerups;
using Sound;
using System;
using UnityEngine;

namespace Obstacles
{
	public class BigObstacleScript : ObstacleScript
	{
		public override bool ItsBigObstacle { get { return true; } }

		[SerializeField]
		private float bigObstacleTargetSpeed = 50f;

		[SerializeField]
		private float bigObstacleRotateSpeed = 0.75f;

		[SerializeField]
		private float randomRotationTime = 5;

		[SerializeField]
		private float distanceToZero = 10f;

		private Vector3 bigObstaclePos = new Vector3();
		private Vector3 bigObstacleRot = new Vector3();
		private Vector3 bigObstacleVelocity = new Vector3();

		private float randomRotationCounter;

		public override void Spawn(Transform parent, Vector3 pos, Color col)
		{
			base.Spawn(parent, pos, col);

			Trans.localScale = Vector3.zero;

			bigObstaclePos = pos;
			// Zeroing the counter makes the call below pick a spin at once, because the decrement
			// takes it below zero.
			randomRotationCounter = 0;
			RandomizeRotation();

			Rigid.isKinematic = false;
			ObstacleState = ObstacleStateEnum.Spawned;

			GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.SlowmoStart);

			// Grows from zero to 4 over 0.8 s, then the delayed tween settles to the controller's
			// scale over 0.2 s; colliders stay off until that ends.
			Trans.DOScale(new Vector3(4f, 4f, 4f), 0.8f).SetEase(Ease.InSine);
			Trans.DOScale(ObstacleController.Instance.BigObstacleScale, 0.2f)
				.SetEase(Ease.InOutSine)
				.SetDelay(0.8f)
				.OnComplete(BigScaleAnimEnd);
		}

		private void BigScaleAnimEnd()
		{
			SetColliders(true);
		}

		private void RandomizeRotation()
		{
			randomRotationCounter -= Time.unscaledDeltaTime;

			if (randomRotationCounter <= 0)
			{
				randomRotationCounter = randomRotationTime;

				// Each axis gets a magnitude between 20 and 45 with a random sign.
				bigObstacleRot.x = UnityEngine.Random.Range(45f, 20f) * (UnityEngine.Random.Range(0, 2) > 0 ? 1f : -1f);
				bigObstacleRot.y = UnityEngine.Random.Range(45f, 20f) * (UnityEngine.Random.Range(0, 2) > 0 ? 1f : -1f);
				bigObstacleRot.z = UnityEngine.Random.Range(45f, 20f) * (UnityEngine.Random.Range(0, 2) > 0 ? 1f : -1f);
			}
		}

		public override void UpdatePos(float speed)
		{
			if (ObstacleState == ObstacleStateEnum.Spawned)
			{
				bigObstacleVelocity = Rigid.velocity;
				// Spring toward home: with target speed 50 and a 0.02 s frame, an offset of 2 adds
				// 2 to the velocity.
				bigObstacleVelocity += (bigObstaclePos - Rigid.position) * (bigObstacleTargetSpeed * Time.unscaledDeltaTime);
				// Damps by distance: at distance 5 with distanceToZero 10 the velocity is halved,
				// and at 10 or more it becomes zero because Lerp clamps its factor. Going through
				// Vector2 also leaves z at zero.
				bigObstacleVelocity = Vector2.Lerp(bigObstacleVelocity, Vector2.zero, Vector2.Distance(Rigid.position, bigObstaclePos) / distanceToZero);

				Rigid.velocity = bigObstacleVelocity;
				Rigid.AddTorque(bigObstacleRot * bigObstacleRotateSpeed * Time.deltaTime);
				RandomizeRotation();
			}
		}

		public override void Hitted(Vector3 position, Vector3 norm, float forceMultieplier, PowerupEnumType fromPowerup = PowerupEnumType.None)
		{

			if (!CanHit)
			{
				return;
			}

			base.Hitted(position, norm, forceMultieplier, fromPowerup);

			if (usedEnergy < obstacleEnergy)
			{

				ParticleController.Instance.PlayBigHitParticles(position, norm, ObstacleColor);
				// Scaling x and moving the contact point along z puts the force off-centre, so the
				// hit also spins the body; Acceleration mode ignores mass.
				norm.x *= UnityEngine.Random.Range(3f, 5f);
				position.z = UnityEngine.Random.Range(-1.5f, 1.5f);

				Rigid.AddForceAtPosition(norm * (ObstacleController.Instance.hittedForce * forceMultieplier), position, ForceMode.Acceleration);
			}
		}

		protected override void PlayPickUpSound(PowerupEnumType fromPowerup)
		{
			GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.SlowmoEnd);
		}
	}
}
