/*
 * Looks up UI records in a list supplied at construction and returns an entity for the first
 * record whose Id matches. If nothing matches it returns null, synchronously in both cases.
 */
using System;
using System.Collections.Generic;

namespace Data.Repositories.EffectUIRepository
{
    public class EffectUIRepository : IRepository<IEffectUIEntity>
    {
        /// <summary>
        /// The constructor replaces this initial list with the caller's list reference, so later
        /// changes to that list are seen here.
        /// </summary>
        private List<EffectUIRecord> _effectUIRecords = new List<EffectUIRecord>();

        public EffectUIRepository(List<EffectUIRecord> effectUIRecords)
        {
            _effectUIRecords = effectUIRecords;
        }

        public void Get(string id, Action<IEffectUIEntity> onLoad)
        {
            foreach (EffectUIRecord record in _effectUIRecords)
            {
                if (record.Id == id)
                {
                    // A new entity is created for each call.
                    onLoad(record.CreateEntity());
                    return;
                }
            }

            onLoad(null);
        }
    }
}
