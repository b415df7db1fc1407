/*
 * Applies one update request to every cached entity whose record lists its id. GetActions gathers
 * the matching actions from those entities, and Execute calls each one, which runs the entity's
 * Update.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennotra.Achievements.Commands
{
    public class UpdateAchievementValueCommand : IAchievementCommand
    {
        protected IAchievementSystem _system;
        protected UpdateAchievementValueRequest _request;

        public UpdateAchievementValueCommand(IAchievementSystem system, UpdateAchievementValueRequest request)
        {
            _system = system;
            _request = request;
        }

        public virtual void Execute()
        {
            var actions = GetActions();

            foreach (var action in actions)
            {
                action.Call(_request);
            }
        }

        /// <summary>
        /// Only entities already loaded into the repository are reached. A record that lists the id
        /// twice contributes two actions, so its update is applied twice.
        /// </summary>
        protected virtual List<AchievementAction> GetActions()
        {
            var entities = _system.Repository.GetEntitiesWithActions(_request);
            var actions = new List<AchievementAction>();

            foreach (var entity in entities)
            {
                var filteredActions = entity.Actions.Where(action => action.Id == _request.Id).ToList();
                actions.AddRange(filteredActions);
            }

            return actions;
        }
    }
}
