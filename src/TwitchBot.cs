/*
 * Runs a chat bot that keeps a waiting list of players over an IRC connection. Run connects, sends
 * PASS and NICK, completes `connected`, and then reads server lines in a loop. It answers PING and
 * splits each PRIVMSG into sender, text and channel. Moderators' messages go to AdninMassage,
 * which opens the list, takes the next players or removes a name. Other users' messages go to
 * Massage, which handles join, leave and view while the list is open. Most replies go to every
 * configured channel. SendMassage and JoinChannel wait on `connected`, so callers may use them
 * before login has been sent.
 */
using System.Collections;
using System.Net.Sockets;

namespace TwitchBot
{
    public class TwitchBot
    {
        private Datamodel data;


        private StreamReader streamReader;
        private StreamWriter streamWriter;
        /// <summary>
        /// Starts false and is set true only by the open command. While it is false, raw server
        /// lines are echoed to the console and non-bot senders get the close text.
        /// </summary>
        private bool isOpen;


        /// <summary>
        /// Usernames in join order. Index 0 is the next player to be taken.
        /// </summary>
        ArrayList waitingList = new ArrayList();
        /// <summary>
        /// Completed once the login lines are written. Sending methods await it so they never use
        /// streamWriter before it exists.
        /// </summary>
        TaskCompletionSource<int> connected = new TaskCompletionSource<int>();


        /// <summary>
        /// Names taken by the last next-player command, each followed by ", ".
        /// </summary>
        string currentPlayer = "";

        public TwitchBot()
        {
            data = JSONFieleReader.Reade();
            Console.Title = "waiting list";
        }

        public async Task Run()
        {
            TcpClient client = new TcpClient();
            await client.ConnectAsync(data.Ip, data.Port);

            streamReader = new StreamReader(client.GetStream());
            // WriteLineAsync appends NewLine after the text, so strings that already end in "\r\n"
            // are followed by an empty line.
            streamWriter = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            await streamWriter.WriteLineAsync("PASS " + data.Password + "\r\n");
            await streamWriter.WriteLineAsync("NICK " + data.BotUsername + "\r\n");
            await streamWriter.FlushAsync();
            connected.SetResult(0);

            // Reads the server one line at a time until the server closes the connection.
            while (true)
            {
                string? readString = await streamReader.ReadLineAsync();
                if (readString == null)
                    throw new IOException("The server closed the connection.");

                if (!isOpen)
                    Console.WriteLine(readString);
                
                // For ":user1!user1@host PRIVMSG #chan :!join" the chunks are the prefix,
                // "PRIVMSG", "#chan" and the message words.
                string[] readStringChunks = readString.Split(" ");

                // "PING :host" splits into "PING" and ":host", so the reply is "PONG :host".
                if (readString.StartsWith("PING"))
                    await streamWriter.WriteLineAsync("PONG " + readStringChunks[1]);

                if (readStringChunks.Length > 2)
                {

                    if (readStringChunks[1] == "PRIVMSG")
                    {
                        // The nickname lies between the leading ':' and '!'. For
                        // ":user1!user1@host", '!' is at index 6 and Substring(1, 5) gives
                        // "user1".
                        int nickEnd = readStringChunks[0].IndexOf("!");
                        string username = readStringChunks[0].Substring(1, nickEnd - 1);

                        // The first ':' after position 0 starts the message text, so colons inside
                        // the text stay in it.
                        int index = readString.IndexOf(':', 1);
                        string massage = readString.Substring(index + 1);

                        string channel = readStringChunks[2].TrimStart('#');

                        // A moderator's message is handled here first and can then also pass
                        // through the regular handling below.
                        if (data.ListMods.Contains(username))
                            await AdninMassage(massage, username, channel);

                        // The bot's own messages are ignored. While the list is closed, any other
                        // user's message makes the bot broadcast the close text.
                        if (data.BotUsername != username && isOpen)
                            await Massage(massage, username, channel);
                        else
                        if (data.BotUsername != username)
                        {
                            await sendMassageToAllChanels(data.CloseWiatingListText);
                        }

                    }
                }
            }
        }

        private async Task AdninMassage(string massage, string username, string channel)
        {
            // Commands are case-insensitive prefix matches, each checked on its own, so one
            // message can match more than one.
            if (massage.ToLower().StartsWith(data.OpenWiatingListComand.ToLower()))
            {
                isOpen = true;
                await SendMassage(channel, data.OpenWiatingListText);
            }

            if (massage.ToLower().StartsWith(data.GetNextPlayerFromListComant.ToLower()))
            {
                // Cleared before the empty check, so an empty list also leaves no current players.
                currentPlayer = "";
                if (waitingList.Count == 0)
                {
                    await SendMassage(channel, data.GetNextPlayerFromListEmptyText);
                    return;
                }
                
                string[] massageObjekts = massage.Split(" ");

                // An optional count, as in "cmd 3". A count that isn't a number takes nobody and
                // sends nothing.
                if (massageObjekts.Length > 1)
                {
                    if (int.TryParse(massageObjekts[1], out int playerNumber))
                    {
                        // Stops early when the list runs out. With [a, b] and a count of 3,
                        // currentPlayer becomes "a, b, ".
                        for (int i = 0; waitingList.Count > 0 && i < playerNumber; i++)
                        {
                            object user = waitingList[0];
                            waitingList.Remove(user);
                            currentPlayer += user + ", ";
                        }

                        await sendMassageToAllChanels(data.GetNextPlayerFromListText.Replace("{nexstPlayer}", currentPlayer).Replace("{channel}", channel));
                    }
                }
                else
                {
                    for (int i = 0; waitingList.Count > 0 && i < data.StandartPlayerNumber; i++)
                    {
                        object user = waitingList[0];
                        waitingList.Remove(user);
                        currentPlayer += user + ", ";
                    }

                    await sendMassageToAllChanels(data.GetNextPlayerFromListText.Replace("{nexstPlayer}", currentPlayer).Replace("{channel}", channel));
                }

            }

            if (massage.ToLower().StartsWith(data.RemovePlyerFromListComand.ToLower()))
            {
                string[] massageObjekts = massage.Split(" ");
                if (massageObjekts.Length > 1)
                {
                    // Removes an exact, case-sensitive match. The removal text is broadcast even
                    // when the name was not in the list.
                    waitingList.Remove(massageObjekts[1]);
                    await sendMassageToAllChanels(data.RemovePlyerFromListText.Replace("{mod}", username).Replace("{user}", massageObjekts[1]));
                }
            }

        }

        private async Task Massage(string massage, string username, string channel)
        {
            // A duplicate gets its 1-based place. Otherwise the name is added while there is room,
            // and its place is the new Count. With 20 names and the default maximum, the full text
            // is sent instead.
            if (massage.ToLower().StartsWith(data.JoinComant.ToLower()))
            {
                if (waitingList.Contains(username))
                {
                    await sendMassageToAllChanels(data.AllredyJointTexst.Replace("{username}", username).Replace("{channel}", channel).Replace("{userListPos}", (waitingList.IndexOf(username) + 1).ToString()));
                }
                else if (waitingList.Count < data.MaxWaitingListMember)
                {
                    waitingList.Add(username);
                    await sendMassageToAllChanels(data.JoinText.Replace("{username}", username).Replace("{channel}", channel).Replace("{userListPos}", waitingList.Count.ToString()));
                }
                else await sendMassageToAllChanels(data.ListFullText.Replace("{username}", username).Replace("{channel}", channel));
            }

            if (massage.ToLower().StartsWith(data.LeaveComant.ToLower()))
            {
                // Remove does nothing if the user is not in the list, but the leave text is still
                // broadcast.
                waitingList.Remove(username);

                await sendMassageToAllChanels(data.LeaveText.Replace("{username}", username).Replace("{channel}", channel));
            }

            if (massage.ToLower().StartsWith(data.ViewWatingListComant.ToLower()))
            {
                // Builds one line such as "  1. a  2. b" and sends it only to the channel that
                // asked. An empty list sends an empty message.
                string temp = "";
                int pos = 1;
                foreach (var item in waitingList)
                {
                    temp += $"  {pos}. {item}";
                    pos++;
                }
                await SendMassage(channel, temp);
            }

            // The console is redrawn only after regular-user messages, not after moderator
            // commands.
            ShowListOnConsole();
        }

        private void ShowListOnConsole()
        {
            // Prints the current players and a separator, then the list numbered from 1, with a
            // blank gap after every fifth name.
            Console.Clear();
            int index = 1;
            Console.WriteLine(currentPlayer);
            Console.WriteLine("\n**********************************************************************\n");
            if(waitingList.Count==0)
            {
                Console.WriteLine(data.GetNextPlayerFromListEmptyText);
                return;
            }    
                
            foreach (var user in waitingList)
            {
                

                Console.WriteLine($"{index}. {user}");
                if (index % 5 == 0)
                    Console.WriteLine("\n");
                index++;
            }
                
        }

        /// <summary>
        /// Sends to the channels one after another, in list order.
        /// </summary>
        public async Task sendMassageToAllChanels(string message)
        {
            foreach (var channel in data.Channels)
            {
                await SendMassage(channel, message);
            }
        }

       
        public async Task SendMassage(string channel, string message)
        {
            await connected.Task;
            // Sends as "PRIVMSG #channel : text", writing only after login has been sent.
            await streamWriter.WriteLineAsync($"PRIVMSG #{channel} : {message} \r\n");
            await streamWriter.FlushAsync();

        }


        public async Task JoinChannel(string channel)
        {
            await connected.Task;
            // Adding the channel to Channels means later broadcasts also reach it.
            data.Channels.Add(channel);
            await streamWriter.WriteLineAsync("JOIN #" + channel + "\r\n");
        }
        public async Task JoinChannel()
        {
            await connected.Task;
            foreach (var channel in data.Channels)
            {
                await streamWriter.WriteLineAsync("JOIN #" + channel + "\r\n");
                // A null JoinChannelText is sent as an empty message.
                await SendMassage(channel, data.JoinChannelText ?? "");
            }
        }




    }
}
