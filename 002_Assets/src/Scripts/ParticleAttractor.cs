using UnityEngine;


/// <summary>
/// Gravitates particles to an absorbing planet.
/// </summary>
public class ParticleAttractor : MonoBehaviour {
	
	/// <summary>
	/// The particle system to control.
	/// </summary>
	public ParticleSystem		emitter;
	
	/// <summary>
	/// The position of the planet.
	/// </summary>
	public Vector3				target = Vector3.zero;
	
	
	// * PRIVATE SEGMENT * //
	
	private ParticleSystem.Particle[]	particles;
	
	private const float				RotateSpeedRad = 6.981317f;
	
	
	#region Unity Event Methods
	
	void Start() {
		// Sized once from maxParticles. GetParticles fills at most this many.
		particles = new ParticleSystem.Particle[ emitter.maxParticles ];
	}
	
	void Update() {
		int count = emitter.GetParticles( particles );
		
		for ( int i = 0; i < count; i++ ) {
			// particle is a struct copy, so writes go through particles[i].
			var particle = particles[ i ];
			
			var toTarget = (target - particle.position);
			var toTargetDir = toTarget.normalized;

			// RotateTowards
			// rotates a vector current towards target by no more than maxRadiansDelta and limits the magnitude of current to maxMagnitude.

			float distToTargetX = Mathf.Abs(toTarget.x);
			float distToTargetY = Mathf.Abs(toTarget.y);
			// Particles within 0.4 of the target on both x and y are removed by zeroing their
			// lifetime. z is ignored.
			if (distToTargetX <= 0.4f && distToTargetY <= 0.4f)
			{
				particles[i].lifetime = 0.0f;
			}
			else
			{
				// Turns the velocity toward the target by at most RotateSpeedRad per second, with
				// speed capped at startSpeed.
				particles[ i ].velocity = Vector3.RotateTowards( particle.velocity, toTargetDir * emitter.startSpeed, RotateSpeedRad * Time.deltaTime, emitter.startSpeed );
			}
		}
		
		emitter.SetParticles( particles, count );
		
		// Disables the object once the system has stopped and no particles remain.
		if(emitter.IsAlive() == false)
		{
			gameObject.SetActive(false);
		}
	}
	
	#endregion

}
