/*
 * Holds one scoreboard row as deserialized from the server's JSON, with its level, player pseudo,
 * score and stars.
 */
using JetBrains.Annotations;

namespace ApiClient {
	public class ScoreBoardElement {
		public int ID { get; set; }
		public int UserID { get; set; }
		public string Level { get; set; }
		public string Pseudo { get; [UsedImplicitly] set; }
		public int Score { get; set; }
		public int Stars { get; set; }
	}
}
