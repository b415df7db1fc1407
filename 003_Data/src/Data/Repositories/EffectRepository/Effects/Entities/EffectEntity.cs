/*
 * Base runtime effect. Start resets the lifetime if the effect is timed, calls Apply, marks it
 * Active and runs the OnTick coroutine through the shared ProcessManager. Update counts a timed
 * lifetime down and invokes OnFinished once it reaches zero. Stop kills the tick process, clears
 * Active, calls Remove and also invokes OnFinished. HandleLifeTime refreshes or extends the
 * current lifetime according to the record's LifeTimeType.
 */
using System;
using System.Collections;
using Data.Repositories.EffectRepository.Effects.Records;
using Rennotra.ProcessManagement;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
	public class EffectEntity : IEffectEntity
	{
		// Constants
		private readonly ProcessHandle _onTickProcess = new("EffectEntity/OnTick");
		
		// References
		public readonly EffectRecord Record;
		private readonly ProcessManager _processManager;
		
		// Members
		public string Id => Record.Id;
		public bool IsTimed => Record.LifeTime.Enabled;
		public Action<EffectEntity> OnFinished { get; set; }
		public float Lifetime => Record.LifeTime.Value;
		public float CurentLifeTime => _currentLifetime;
		public Pawn Source { get; set; }
		private float _currentLifetime;
		protected bool Active;

		/* ---------------------------------------------------------------------- */
		
		// Constructor

		public EffectEntity(EffectRecord record)
		{
			Record = record;
			// The process manager is taken from AssetManager.I when the entity is constructed.
			_processManager = AssetManager.I.ProcessManager;
		}

		/* ---------------------------------------------------------------------- */
		
		/* Virtual methods always meant to be overriden */
		
		protected virtual void Apply(Pawn pawn) { }
		protected virtual IEnumerator OnTick(Pawn pawn) { yield break; }
		protected virtual void Remove(Pawn pawn) { }
		 
		/* ---------------------------------------------------------------------- */
		
		/* Virtual that can be overriden */
		
		public virtual bool CanBeApplied(Pawn pawn) => true;

		/* ---------------------------------------------------------------------- */
		
		// Methods
		
		public void Update(float deltaTime)
		{
			// Untimed effects never count down here and end only through Stop.
			if (!IsTimed) return;
				
			_currentLifetime -= deltaTime;
			
			// Once the lifetime is at or below zero, each later Update call invokes OnFinished
			// again.
			if (_currentLifetime > 0) return;
			
			OnFinished?.Invoke(this);
		}

		public void Start(Pawn pawn)
		{
			if (IsTimed) _currentLifetime = Lifetime; 
			
			Apply(pawn);
						
			// Active must be true before Run, so that OnTick loops that check Active start
			// running.
			Active = true;
			
			_processManager.Run(_onTickProcess, OnTick(pawn));
		}

		public void Stop(Pawn pawn)
		{
			// Active is cleared before Remove, so tick loops see the effect as inactive.
			if (_processManager != null)
				_processManager.Kill(_onTickProcess);
				
			Active = false;

			Remove(pawn);
			
			OnFinished?.Invoke(this);
		}
		
		public void HandleLifeTime()
		{
			switch (Record.LifeTimeType)
			{
				// With a Lifetime of 5 and a current value of 2, Reset sets the lifetime to 5 and
				// Add sets it to 7; any other type leaves it unchanged.
				case LifeTimeType.Reset:
				{
					_currentLifetime = Lifetime;
					
					break;
				}
				
				case LifeTimeType.Add:
				{
					_currentLifetime += Lifetime;
					
					break;
				}
			}
		}

		public void SetCurrentLifeTime(float value) => _currentLifetime = value;
	}
}
