/*
 * Task asking to advance time by a number of years; it builds a French statement and returns a
 * fixed colour.
 */
namespace BrivaTec.MisaRia.Common.Data
{
    public class UpdateForestTask : ITask
    {
        public int Duration;

        public TaskType Type { get; set; }

        public string GetStatement()
        {
            string statement = $"Avancer dans le temps de {Duration} année";
            // Only a Duration above 1 adds the plural "s": 1 gives "1 année.", 3 gives "3
            // années.", and 0 or less stays singular.
            if (Duration > 1)
                statement += "s";
            return statement + ".";
        }

        public UnityEngine.Color GetColor()
        {
            // The three-argument constructor sets alpha to 1, so the colour is fully opaque.
            return new UnityEngine.Color(0.47f, 0.73f, 0.16f);
        }
    }
}
