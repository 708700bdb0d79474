using UnityEngine;
using System;

/// <summary>
/// Serializable lets Unity save and edit this inside a component's inspector.
/// </summary>
[Serializable]

//sometimes Unity ties to help us out by adding other component scripts to our objects. 
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(CharacterMotor))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(DealDamage))]

public class TextureGroup
{
        public Texture2D texture;
		public AudioClip[] stepSounds;
		public float pitchMin = 0.75f;
		public float pitchMax = 1.0f;
}
