/*
 * Adds completion logic and event forwarding on top of the repository. Get subscribes each newly
 * loaded entity to the event handler and to OnMaxValueReached, which stamps completion with the
 * time provider's clock. Remove and Clear unsubscribe before the repository drops entities.
 */
namespace Rennotra.Achievements
{
    public class AchievementSystem : IAchievementSystem
    {
        public virtual IAchievementRepository Repository { get; }
        public virtual IAchievementTimeProvider TimeProvider { get; }
        public virtual IAchievementEventHandler EventHandler { get; }

        public AchievementSystem(IAchievementRepository repository, IAchievementTimeProvider timeProvider, IAchievementEventHandler eventHandler)
        {
            Repository = repository;
            TimeProvider = timeProvider;
            EventHandler = eventHandler;
        }

        public virtual AchievementEntity Get(AchievementRecord record)
        {
            // Checked before Get loads the entity, so handlers are attached only once; without it,
            // repeated Get calls would add duplicate subscriptions.
            bool alreadyInRepository = Repository.Contains(record);

            var entity = Repository.Get(record);

            if (alreadyInRepository == false)
            {
                entity.OnUpdated += EventHandler.InvokeOnUpdated;
                entity.OnMaxValueReached += OnMaxValueReached;
                entity.OnCompleted += EventHandler.InvokeOnCompleted;
            }

            return entity;
        }

        public virtual bool Remove(AchievementRecord record)
        {
            // Get here returns the cached entity without reloading, since Contains has confirmed
            // it is present.
            if (Repository.Contains(record))
            {
                var entity = Repository.Get(record);

                entity.OnUpdated -= EventHandler.InvokeOnUpdated;
                entity.OnMaxValueReached -= OnMaxValueReached;
                entity.OnCompleted -= EventHandler.InvokeOnCompleted;
            }

            return Repository.Remove(record);
        }

        /// <summary>
        /// The repository subscribed storage first, so reaching the cap saves the value first.
        /// Complete then saves again and notifies the handler's completion listeners.
        /// </summary>
        public virtual void OnMaxValueReached(AchievementEntity entity)
        {
            entity.Complete(TimeProvider.Now);
        }

        public virtual void Clear()
        {
            foreach (var entity in Repository.GetAll())
            {
                entity.OnUpdated -= EventHandler.InvokeOnUpdated;
                entity.OnMaxValueReached -= OnMaxValueReached;
                entity.OnCompleted -= EventHandler.InvokeOnCompleted;
            }

            Repository.Clear();
        }
    }
}
