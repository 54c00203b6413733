/*
 * Reads confic.json from the working directory to its end and deserializes it into a Datamodel by
 * property name.
 */
using System.Text.Json;

namespace TwitchBot
{
    public class JSONFieleReader
    {
        public static Datamodel Reade()
        {

            StreamReader streamReader = new StreamReader("confic.json");
            string jsonString = streamReader.ReadToEnd();
            streamReader.Close();
            return JsonSerializer.Deserialize<Datamodel>(jsonString);
        }
    }
}
