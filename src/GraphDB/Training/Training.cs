// Training types of the index training calls (Indexes.cs).
using Mosaik.Schema;

namespace Mosaik.GraphDB.Training
{
    public class TrainTestScores<T> : PlainObject
    {
    }

    public class TrainingUpdate : PlainObject
    {
    }

    /// <summary>
    /// Updates hands out the list itself, not a copy, so entries added later by Append show up
    /// through it in the order they were added.
    /// </summary>
    public class TrainingHistory
    {
        private readonly List<TrainingUpdate> _updates = new List<TrainingUpdate>();

        public IReadOnlyList<TrainingUpdate> Updates => _updates;

        public void Append(TrainingUpdate update)
        {
            _updates.Add(update);
        }
    }
}
