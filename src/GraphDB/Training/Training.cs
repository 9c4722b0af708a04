// Training types of the index training calls (Indexes.cs).
namespace Mosaik.GraphDB.Training
{
    public class TrainTestScores<T>
    {
    }

    public class TrainingUpdate
    {
    }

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
