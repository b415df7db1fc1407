/*
 * Holds an inspector-set target and method name, and calls that method on the target's GameObject
 * through SendMessage, only while the application is playing.
 */
using System;
using UnityEngine;

namespace I2.Loc
{
	[Serializable]
	public class EventCallback
	{
		public UnityEngine.MonoBehaviour Target;
		public string MethodName = string.Empty;
		
		public void Execute( UnityEngine.Object Sender=null)
		{
			if (HasCallback() && Application.isPlaying)
				Target.gameObject.SendMessage(MethodName, Sender, SendMessageOptions.DontRequireReceiver);
		}
		
		public bool HasCallback()
		{
			return Target!=null && !string.IsNullOrEmpty(MethodName);
		}
	}
}
