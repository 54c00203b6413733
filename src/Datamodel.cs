/*
 * Holds the bot's settings: the IRC server and login, the channels to join, the moderator names,
 * the waiting-list limits, and each chat command with its reply template. The JSON reader fills it
 * through the public setters by property name, so any property missing from the file keeps the
 * default given here. TwitchBot matches incoming chat against the command strings and fills the
 * placeholders in the reply texts before sending.
 */
namespace TwitchBot
{
    public class Datamodel
    {
        /// <summary>
        /// Channel names without the leading '#'. The bot joins each one, and every broadcast reply
        /// goes to all of them.
        /// </summary>
        private List<string> channels = new List<string>();
        /// <summary>
        /// Exact, case-sensitive nicknames. A sender in this list gets the moderator commands.
        /// </summary>
        private List<string> listMods = new List<string>();

        /// <summary>
        /// A join is refused once the waiting list holds this many names.
        /// </summary>
        private int maxWaitingListMember = 20;
        /// <summary>
        /// How many players the next-player command takes when it is given no count.
        /// </summary>
        private int standartPlayerNumber = 2;

        /// <summary>
        /// The IRC host and plain TCP port that Run connects to.
        /// </summary>
        private string ip = "irc.chat.twitch.tv";
        private int port = 6667;
        private string password = "";
        /// <summary>
        /// Static, so every Datamodel instance shares it and the last value set applies to all of
        /// them.
        /// </summary>
        private static string botUsername = "";
        private string joinChannelText = "Bot joint the cannel";

        private string joinComant = "!join";
        private string joinText = "join";
        /// <summary>
        /// Shown to a user who joins twice. It can use {username}, {channel} and {userListPos}, the
        /// user's 1-based place in the list.
        /// </summary>
        private string allredyJointTexst = "";
        private string listFullText = "";

        private string leaveComant = "!leave";
        private string leaveText = "leave";

        private string viewWatingListComant = "";

        private string getNextPlayerFromListComant = "";
        /// <summary>
        /// The template for the chosen players. {nexstPlayer} becomes the comma-separated names and
        /// {channel} the channel the command came from.
        /// </summary>
        private string getNextPlayerFromListText = "";
        private string getNextPlayerFromListEmptyText = "";

        private string removePlyerFromListComand = "";
        /// <summary>
        /// {mod} becomes the moderator who sent the command and {user} the name that was removed.
        /// </summary>
        private string removePlyerFromListText = "";

        private string openWiatingListComand = "";
        private string openWiatingListText = "";
        private string closeWiatingListText = "";


        public List<string> Channels { get => channels; set => channels = value; }
        public List<string> ListMods { get => listMods; set => listMods = value; }
        public int MaxWaitingListMember { get => maxWaitingListMember; set => maxWaitingListMember = value; }
        public int StandartPlayerNumber { get => standartPlayerNumber; set => standartPlayerNumber = value; }

        public string Ip { get => ip; set => ip = value; }
        public int Port { get => port; set => port = value; }
        public string BotUsername { get => botUsername; set => botUsername = value; }
        public string Password { get => password; set => password = value; }
        /// <summary>
        /// {botUsername} is replaced with whatever BotUsername holds when this setter runs, so the
        /// name is filled in only if BotUsername was set first. The default field text never passes
        /// through this replacement.
        /// </summary>
        public string JoinChannelText { get => joinChannelText; set => joinChannelText = value.Replace("{botUsername}", BotUsername );}
        public string JoinComant { get => joinComant; set => joinComant = value; }
        public string JoinText { get => joinText; set => joinText = value; }
        public string LeaveComant { get => leaveComant; set => leaveComant = value; }
        public string LeaveText { get => leaveText; set => leaveText = value; }
        public string AllredyJointTexst { get => allredyJointTexst; set => allredyJointTexst = value; }
        public string ListFullText { get => listFullText; set => listFullText = value; }
        public string ViewWatingListComant { get => viewWatingListComant; set => viewWatingListComant = value; }
        public string GetNextPlayerFromListComant { get => getNextPlayerFromListComant; set => getNextPlayerFromListComant = value; }
        public string GetNextPlayerFromListText { get => getNextPlayerFromListText; set => getNextPlayerFromListText = value; }
        public string GetNextPlayerFromListEmptyText { get => getNextPlayerFromListEmptyText; set => getNextPlayerFromListEmptyText = value; }
        public string RemovePlyerFromListComand { get => removePlyerFromListComand; set => removePlyerFromListComand = value; }
        public string RemovePlyerFromListText { get => removePlyerFromListText; set => removePlyerFromListText = value; }
        public string OpenWiatingListComand { get => openWiatingListComand; set => openWiatingListComand = value; }
        public string OpenWiatingListText { get => openWiatingListText; set => openWiatingListText = value; }
        public string CloseWiatingListText { get => closeWiatingListText; set => closeWiatingListText = value; }
    }
}
