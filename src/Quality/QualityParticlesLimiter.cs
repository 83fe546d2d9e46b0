/*
 * Limits the particle count and emission rates of one particle system, or of every child system
 * including inactive ones, by quality level. Start collects the systems, snapshots each one's own
 * max count and constant rates as the fallback, subscribes, and applies the current level. If it
 * finds no systems, it removes itself instead. Each level change writes one shared setting to
 * every system, or restores the snapshots when the level has no entry.
 */
using UnityEngine;

namespace Quality
{
	public class QualityParticlesLimiter : MonoBehaviour
	{
		/*
		 * vars
		 */
		public bool dontChangeChilds;
		private ParticleSystem[] particles;
		private ParticlesSettings[] defaultSettings;

		/// <summary>
		/// Only names are set here, so unless values are filled in the inspector, every level has
		/// zero particles and emission off.
		/// </summary>
		public ParticlesSettings[] particlesSettings = new ParticlesSettings[] {
			new ParticlesSettings() {
				name = QualitySettingsController.QualityType.LOW.ToString(),
			},
			new ParticlesSettings() {
				name = QualitySettingsController.QualityType.MEDIUM.ToString(),
			},
			new ParticlesSettings() {
				name = QualitySettingsController.QualityType.HIGH.ToString(),
			},
			new ParticlesSettings() {
				name = QualitySettingsController.QualityType.ULTRA.ToString(),
			},
		};

		public ParticlesSettings overideSettings;
		
		/*
		 * mono functions
		 */
		private void OnDestroy()
		{
			QualitySettingsController.OnQualityLevelChanged -= OnQualityLevelChanged;
		}

		private void Start()
		{
			// With this flag only a system on this GameObject is used; if there is none, particles
			// stays null and the Destroy below runs.
			if (dontChangeChilds)
			{
				ParticleSystem singleParticle = GetComponent<ParticleSystem>();

				if (singleParticle)
				{
					particles = new ParticleSystem[] { singleParticle };
				}
			}

			else
			{
				particles = GetComponentsInChildren<ParticleSystem>(true);
			}


			if (particles != null && particles.Length > 0)
			{
				defaultSettings = new ParticlesSettings[particles.Length];
				for (int i = 0; i < particles.Length; i++)
				{
					// Only the constant part of each rate curve is kept, and restoring writes
					// those constants back.
					defaultSettings[i] = new ParticlesSettings()
					{
						maxParticles = particles[i].main.maxParticles,
						rateOverTime = particles[i].emission.rateOverTime.constant,
						rateOverDistance = particles[i].emission.rateOverDistance.constant
					};
				}

				QualitySettingsController.OnQualityLevelChanged += OnQualityLevelChanged;
				OnQualityLevelChanged(QualitySettingsController.Instance.QualityLevel);
			}

			else
			{
				Destroy(this);
			}
		}

		private void OnQualityLevelChanged(int level)
		{
			if (particlesSettings.Length > level)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					// The modules are views onto the system, so setting properties on these locals
					// changes the particle system itself.
					ParticleSystem.MainModule particleMain = particles[i].main;

					ParticleSystem.EmissionModule particleEmisson = particles[i].emission;

					particleMain.maxParticles = particlesSettings[level].maxParticles;
					// A maximum of zero also turns emission off.
					particleEmisson.enabled = particlesSettings[level].maxParticles > 0;
					particleEmisson.rateOverTime = particlesSettings[level].rateOverTime;
					particleEmisson.rateOverDistance = particlesSettings[level].rateOverDistance;
				}
			}
			else
			{
				for (int i = 0; i < particles.Length; i++)
				{
					ParticleSystem.MainModule particleMain = particles[i].main;
					ParticleSystem.EmissionModule particleEmisson = particles[i].emission;

					particleMain.maxParticles = defaultSettings[i].maxParticles;
					particleEmisson.enabled = defaultSettings[i].maxParticles > 0;
					particleEmisson.rateOverTime = defaultSettings[i].rateOverTime;
					particleEmisson.rateOverDistance = defaultSettings[i].rateOverDistance;
				}
			}

		}


		#region subclasses...........................................................................

		[System.Serializable]
		public struct ParticlesSettings
		{
			public string name;
			public int maxParticles;
			public float rateOverTime;
			public float rateOverDistance;
		}
		#endregion//subclasses.......................................................................


	}
}
