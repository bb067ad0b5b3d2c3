// Stand-in for the snake game's Photon servers (name server, master, game-server plug-in), in process: answers what a round needs; the console word `server` makes it send the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class GameServerStandIn
    {
        // "host:port" the stand-in answers at (the start sets it from enter.json's "photon"); any other address fails to connect
        public static string Address;
        // Map, room properties, spawn and food tiles; when not set, Photon/server-settings.json beside the program, else the one in this folder
        public static string SettingsFile;

        internal const string NameServerAddress = "ns.photon-cloud.example:5058";

        // Event codes and keys of the game (values of the client's EventCode, EventParam, SnakeDeathCause, DebuggerOperations)
        private const byte SerializePlayer = 1, SpawnPlayer = 2, PlayerDies = 3, SpawnFood = 4, SpawnCoin = 6, SnakePickupCoin = 7,
            SnakeScore = 9, RoomRankingUpdate = 10, PlayerRankUpdate = 11, SwitchActorId = 12, DebugInfo = 13, ExecCommand = 15;
        private const byte NicknameParam = 1;
        private const byte HitOtherSnake = 1, HitMapBounds = 2;
        private const byte DebugLog = 0, DebugBox = 1, DebugArrow = 2;
        private const int StartLength = 3;
        // Photon's own codes
        private const byte OpRaiseEvent = 253, EvGameList = 230, EvGameListUpdate = 229, EvJoin = 255, EvLeave = 254, EvPropertiesChanged = 253;

        internal class Link
        {
            internal LoadBalancingClient Client;
            internal bool InLobby;
            internal GameRoom Room;
            internal int ActorNr;
            internal int Tick;
            internal Hashtable Properties;
            internal Snake Snake;
        }

        internal class Snake
        {
            internal int Id, Length, Score, Gold, Tick, StepsLeft;
            internal string Nickname;
            internal byte Color, Dir;
            internal float Speed;
            internal int[] Skins;
            internal List<Vector2> Body = new List<Vector2>();   // tile centres (x, z), head first
        }

        internal class GameRoom
        {
            internal string Name;
            internal int NextActor = 1, MasterId, NextCoinId = 1;
            internal List<Link> Links = new List<Link>();
            internal Hashtable Properties;
            internal List<int[]> Food = new List<int[]>();     // {id, type, column, row}
            internal List<int[]> Coins = new List<int[]>();    // {id, column, row}
            internal Snake Bot;
        }

        private class Settings
        {
            public string Region;
            public int MaxPlayers, MapWidth, MapHeight, MaxSnakeLength, Colors;
            public float SyncAreaSize, TurboSpeedFactor;
            public int[] ScoringMultipliers, Spawn, Bot;
            public float[] SnakeSpeedMapping;
            public int[][] Food, GoldFood;
        }

        private static readonly List<Link> links = new List<Link>();
        private static readonly List<GameRoom> rooms = new List<GameRoom>();
        private static Settings config;
        private static int roomCount, botCount;
        private static bool refuseNextJoin;

        private static Settings Config
        {
            get
            {
                if (config == null)
                {
                    string path = SettingsFile ?? Path.Combine(AppContext.BaseDirectory, "Photon", "server-settings.json");
                    if (!File.Exists(path)) path = Path.Combine(SourceFolder(), "server-settings.json");
                    config = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
                        new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
                }
                return config;
            }
        }

        private static string SourceFolder([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(file);
        }

        // ---- connections (called by LoadBalancingClient) ----

        internal static Link Open(LoadBalancingClient client, string address)
        {
            if (string.IsNullOrEmpty(Address) || address == null ||
                (!string.Equals(address, Address, StringComparison.OrdinalIgnoreCase) && address != NameServerAddress))
            {
                return null;
            }
            var link = new Link { Client = client };
            links.Add(link);
            return link;
        }

        internal static void Close(Link link)
        {
            links.Remove(link);
            LeaveRoom(link);
        }

        internal static bool AnswersPing(string ip)
        {
            return !string.IsNullOrEmpty(Address) && Address.Substring(0, Address.LastIndexOf(':') < 0 ? Address.Length : Address.LastIndexOf(':')) == ip;
        }

        internal static string RegionMasterAddress(string region)
        {
            return !string.IsNullOrEmpty(Address) && region == Config.Region ? Address : null;
        }

        internal static void OnOperationRequest(Link link, byte code, Dictionary<byte, object> parameters)
        {
            if (!links.Contains(link))
            {
                return;
            }
            var response = new OperationResponse { OperationCode = code };
            switch (code)
            {
                case OperationCode.GetRegions:
                    response.Parameters[ParameterCode.Region] = new[] { Config.Region };
                    response.Parameters[ParameterCode.Address] = new[] { Address };
                    break;
                case OperationCode.JoinLobby:
                    link.InLobby = true;
                    link.Client.Receive(response);
                    link.Client.Receive(RoomList(EvGameList, rooms, false));
                    return;
                case OperationCode.JoinGame:
                case OperationCode.CreateGame:
                    JoinRoom(link, response, (string)parameters[ParameterCode.RoomName], (Hashtable)parameters[ParameterCode.PlayerProperties]);
                    return;
                case OpRaiseEvent:
                    object content = parameters[ParameterCode.CustomEventContent];
                    if (link.Room != null && (byte)parameters[ParameterCode.Code] == SpawnPlayer)
                        Spawn(link, (Dictionary<byte, object>)content);
                    else if (link.Room != null && (byte)parameters[ParameterCode.Code] == ExecCommand)
                        Exec(link, (object[])content);
                    return;
            }
            link.Client.Receive(response);
        }

        // ---- rooms ----

        private static void JoinRoom(Link link, OperationResponse response, string name, Hashtable actorProperties)
        {
            bool create = response.OperationCode == OperationCode.CreateGame;
            GameRoom room = create ? null : rooms.Find(r => r.Name == name);
            if (refuseNextJoin || (!create && (room == null || room.Links.Count >= Config.MaxPlayers)))
            {
                response.ReturnCode = refuseNextJoin ? (short)32767 : (short)32765;
                response.DebugMessage = refuseNextJoin ? "client-outdated" : "Game full or closed";
                refuseNextJoin = false;
                link.Client.Receive(response);
                return;
            }
            if (create)
            {
                room = NewRoom(name);
            }
            link.InLobby = false;
            link.Room = room;
            link.ActorNr = room.NextActor++;
            link.Tick = 0;
            link.Snake = null;
            link.Properties = actorProperties ?? new Hashtable();
            room.Links.Add(link);
            if (room.MasterId == 0) room.MasterId = link.ActorNr;

            var players = new Hashtable();
            foreach (Link member in room.Links) players[member.ActorNr] = member.Properties;
            var gameProperties = new Hashtable { { RoomInfo.MaxPlayersKey, (byte)Config.MaxPlayers } };
            if (!create)
            {
                foreach (KeyValuePair<object, object> entry in room.Properties) gameProperties[entry.Key] = entry.Value;
            }
            response.Parameters[ParameterCode.RoomName] = room.Name;
            response.Parameters[ParameterCode.ActorNr] = link.ActorNr;
            response.Parameters[ParameterCode.MasterClientId] = room.MasterId;
            response.Parameters[ParameterCode.GameProperties] = gameProperties;
            response.Parameters[ParameterCode.PlayerProperties] = players;
            link.Client.Receive(response);

            var joinEvent = new EventData { Code = EvJoin };
            joinEvent.Parameters[ParameterCode.ActorNr] = link.ActorNr;
            joinEvent.Parameters[ParameterCode.PlayerProperties] = link.Properties;
            foreach (Link member in room.Links.Where(l => l != link)) member.Client.Receive(joinEvent);
            if (create)
            {
                var propertiesEvent = new EventData { Code = EvPropertiesChanged };
                propertiesEvent.Parameters[ParameterCode.ActorNr] = link.ActorNr;
                propertiesEvent.Parameters[ParameterCode.TargetActorNr] = 0;
                propertiesEvent.Parameters[ParameterCode.Properties] = room.Properties;
                link.Client.Receive(propertiesEvent);
            }
            RoomChanged(room, false);
        }

        private static GameRoom NewRoom(string name)
        {
            Settings s = Config;
            var room = new GameRoom { Name = name ?? "room-" + (++roomCount) };
            room.Properties = new Hashtable
            {
                { "mw", s.MapWidth }, { "mh", s.MapHeight }, { "sas", s.SyncAreaSize }, { "tbosf", s.TurboSpeedFactor }, { "msl", s.MaxSnakeLength },
                { "scmp", s.ScoringMultipliers.Select(v => (object)v).ToArray() },
                { "sspdm", s.SnakeSpeedMapping.Select(v => (object)v).ToArray() }
            };
            int id = 0;
            foreach (int[] tile in s.Food) room.Food.Add(new[] { id++, 0, tile[0], tile[1] });
            foreach (int[] tile in s.GoldFood) room.Food.Add(new[] { id++, 1, tile[0], tile[1] });
            rooms.Add(room);
            return room;
        }

        private static void LeaveRoom(Link link)
        {
            GameRoom room = link.Room;
            if (room == null)
            {
                return;
            }
            room.Links.Remove(link);
            link.Room = null;
            link.Snake = null;
            if (room.Links.Count == 0)
            {
                rooms.Remove(room);
                RoomChanged(room, true);
                return;
            }
            if (room.MasterId == link.ActorNr) room.MasterId = room.Links[0].ActorNr;
            var leaveEvent = new EventData { Code = EvLeave };
            leaveEvent.Parameters[ParameterCode.ActorNr] = link.ActorNr;
            leaveEvent.Parameters[ParameterCode.MasterClientId] = room.MasterId;
            SendToRoom(room, leaveEvent);
            RoomChanged(room, false);
        }

        private static void RoomChanged(GameRoom room, bool removed)
        {
            EventData update = RoomList(EvGameListUpdate, new[] { room }, removed);
            foreach (Link lobbyLink in links.Where(l => l.InLobby)) lobbyLink.Client.Receive(update);
        }

        private static EventData RoomList(byte code, IEnumerable<GameRoom> list, bool removed)
        {
            var games = new Hashtable();
            foreach (GameRoom room in list)
            {
                games[room.Name] = removed
                    ? new Hashtable { { RoomInfo.RemovedKey, true } }
                    : new Hashtable { { RoomInfo.MaxPlayersKey, (byte)Config.MaxPlayers }, { RoomInfo.PlayerCountKey, (byte)room.Links.Count } };
            }
            var listEvent = new EventData { Code = code };
            listEvent.Parameters[ParameterCode.GameList] = games;
            return listEvent;
        }

        // ---- the round ----

        private static void Spawn(Link link, Dictionary<byte, object> request)
        {
            object value;
            string nickname = request.TryGetValue(NicknameParam, out value) ? (string)value : string.Empty;
            int[] skins = request.TryGetValue(ParameterCode.CustomEventContent, out value) ? ((object[])value).Select(v => (int)v).ToArray() : new int[3];
            Snake snake = NewSnake(link.ActorNr, nickname, skins, Config.Spawn);
            snake.Tick = link.Tick;
            link.Snake = snake;
            SendToRoom(link.Room, Event(SpawnPlayer, snake.Id, State(snake)));
            foreach (Snake other in Snakes(link.Room).Where(s => s != snake)) link.Client.Receive(Event(SpawnPlayer, other.Id, State(other)));
        }

        private static Snake NewSnake(int id, string nickname, int[] skins, int[] spawn)
        {
            var snake = new Snake { Id = id, Nickname = nickname, Skins = skins, Length = StartLength, Dir = (byte)spawn[2] };
            snake.Color = (byte)((id - 1) % Config.Colors);
            var head = new Vector2(spawn[0] + 0.5f, spawn[1] + 0.5f);
            for (int i = 0; i < snake.Length; i++) snake.Body.Add(head - Direction(snake.Dir) * i);
            snake.Speed = BaseSpeed(snake.Length);
            return snake;
        }

        // A move step of the client's snake: {byte direction, float x, float z, byte turbo}, x/z the new head tile
        private static void Exec(Link link, object[] command)
        {
            Snake snake = link.Snake;
            GameRoom room = link.Room;
            if (snake == null || command == null || command.Length < 4)
            {
                return;
            }
            snake.Tick = ++link.Tick;
            snake.Dir = (byte)command[0];
            Move(snake, new Vector2((float)command[1], (float)command[2]));
            if (Outside(snake.Body[0]))
            {
                Die(room, snake, HitMapBounds, null);
                return;
            }
            int column = (int)Math.Floor(snake.Body[0].X), row = (int)Math.Floor(snake.Body[0].Y);
            int[] food = room.Food.Find(f => f[2] == column && f[3] == row);
            if (food != null)
            {
                room.Food.Remove(food);
                snake.Score += Multiplier(snake.Length);
                snake.Length = Math.Min(snake.Length + 1, Config.MaxSnakeLength);
                link.Client.Receive(Event(SnakeScore, link.ActorNr, new object[] { link.Tick, snake.Score }));
            }
            int[] coin = room.Coins.Find(c => c[1] == column && c[2] == row);
            if (coin != null)
            {
                PickupCoin(link, coin);
            }
            snake.Speed = BaseSpeed(snake.Length) * ((byte)command[3] != 0 ? Config.TurboSpeedFactor : 1f);
            SendToRoom(room, Event(SerializePlayer, snake.Id, State(snake)));
            link.Client.Receive(Event(SpawnFood, link.ActorNr, new object[] { link.Tick, FoodSnapshot(room) }));
            link.Client.Receive(Event(SpawnCoin, link.ActorNr, CoinSnapshot(room, link.Tick)));
            if (link == room.Links[0])
            {
                MoveBot(room);
            }
        }

        private static void MoveBot(GameRoom room)
        {
            Snake bot = room.Bot;
            if (bot == null || bot.StepsLeft <= 0)
            {
                return;
            }
            bot.StepsLeft--;
            bot.Tick++;
            Move(bot, bot.Body[0] + Direction(bot.Dir));
            if (Outside(bot.Body[0]))
                Die(room, bot, HitMapBounds, null);
            else
                SendToRoom(room, Event(SerializePlayer, bot.Id, State(bot)));
        }

        private static void Move(Snake snake, Vector2 head)
        {
            snake.Body.Insert(0, head);
            if (snake.Body.Count > snake.Length) snake.Body.RemoveRange(snake.Length, snake.Body.Count - snake.Length);
        }

        private static void Die(GameRoom room, Snake snake, byte cause, Snake killer)
        {
            var content = new List<object> { snake.Tick, snake.Score, snake.Gold };
            AddBody(content, snake);
            content.Add(cause);
            if (killer != null)
            {
                content.Add(killer.Id);
                content.Add("bot-" + killer.Id);
            }
            SendToRoom(room, Event(PlayerDies, snake.Id, content.ToArray()));
            if (room.Bot == snake) room.Bot = null;
            foreach (Link member in room.Links.Where(l => l.Snake == snake)) member.Snake = null;
        }

        private static void PickupCoin(Link link, int[] coin)
        {
            link.Room.Coins.Remove(coin);
            link.Snake.Gold++;
            link.Client.Receive(Event(SnakePickupCoin, link.ActorNr, new object[] { link.Tick, coin[0] }));
        }

        // ---- payloads ----

        private static object[] State(Snake snake)
        {
            var content = new List<object> { snake.Tick, snake.Nickname, snake.Color, snake.Skins[0], snake.Skins[1], snake.Skins[2] };
            AddBody(content, snake);
            return content.ToArray();
        }

        // length, speed, direction, head x/z, then the body turns: count, and (if any) the 1-based segment indices
        // followed by one bit per turn (1: the segment goes right of the one before it, 0: left)
        private static void AddBody(List<object> content, Snake snake)
        {
            content.Add(snake.Length);
            content.Add(snake.Speed);
            content.Add(snake.Dir);
            content.Add(snake.Body[0].X);
            content.Add(snake.Body[0].Y);
            var turns = new List<byte>();
            var rights = new List<bool>();
            Vector2 previous = Direction(snake.Dir);
            for (int i = 1; i < snake.Body.Count && i < 256; i++)
            {
                Vector2 step = snake.Body[i - 1] - snake.Body[i];
                Vector2 direction = Math.Abs(step.X) + Math.Abs(step.Y) == 1f ? step : previous;
                if (direction != previous)
                {
                    turns.Add((byte)i);
                    rights.Add(direction == new Vector2(previous.Y, -previous.X));
                }
                previous = direction;
            }
            content.Add((byte)turns.Count);
            if (turns.Count > 0)
            {
                var bits = new byte[turns.Count + (turns.Count + 7) / 8];
                turns.CopyTo(bits);
                for (int k = 0; k < rights.Count; k++)
                {
                    if (rights[k]) bits[turns.Count + k / 8] |= (byte)(1 << (k % 8));
                }
                content.Add(bits);
            }
        }

        // per food type (regular, gold): count, then id and packed tile (column << 16 | row) of each
        private static int[] FoodSnapshot(GameRoom room)
        {
            var data = new List<int>();
            for (int type = 0; type < 2; type++)
            {
                List<int[]> ofType = room.Food.Where(f => f[1] == type).ToList();
                data.Add(ofType.Count);
                foreach (int[] f in ofType)
                {
                    data.Add(f[0]);
                    data.Add(f[2] << 16 | f[3]);
                }
            }
            return data.ToArray();
        }

        private static object[] CoinSnapshot(GameRoom room, int tick)
        {
            var data = new List<object> { tick };
            foreach (int[] c in room.Coins)
            {
                data.Add(c[0]);
                data.Add(c[1] << 16 | c[2]);
            }
            return data.ToArray();
        }

        private static EventData Event(byte code, int actorNr, object content)
        {
            var e = new EventData { Code = code };
            e.Parameters[ParameterCode.ActorNr] = actorNr;
            e.Parameters[ParameterCode.CustomEventContent] = content;
            return e;
        }

        private static void SendToRoom(GameRoom room, EventData e)
        {
            foreach (Link member in room.Links) member.Client.Receive(e);
        }

        private static IEnumerable<Snake> Snakes(GameRoom room)
        {
            foreach (Link member in room.Links) if (member.Snake != null) yield return member.Snake;
            if (room.Bot != null) yield return room.Bot;
        }

        private static Vector2 Direction(byte dir)
        {
            return dir == 0 ? new Vector2(0, 1) : dir == 1 ? new Vector2(1, 0) : dir == 2 ? new Vector2(0, -1) : new Vector2(-1, 0);
        }

        private static bool Outside(Vector2 p)
        {
            return p.X < 0 || p.Y < 0 || p.X >= Config.MapWidth || p.Y >= Config.MapHeight;
        }

        // The room tables as the client reads them: speed pairs {min length, tiles/s} in descending order, multiplier pairs ascending
        private static float BaseSpeed(int length)
        {
            float[] table = Config.SnakeSpeedMapping;
            for (int i = 0; i < table.Length; i += 2) if (length >= table[i]) return table[i + 1];
            return table[table.Length - 1];
        }

        private static int Multiplier(int length)
        {
            int[] table = Config.ScoringMultipliers;
            int multiplier = 1;
            for (int i = 0; i < table.Length && length >= table[i]; i += 2) multiplier = table[i + 1];
            return multiplier;
        }

        // ---- console: `server <subcommand>` ----

        public static void RegisterConsoleCommands()
        {
            UnityEngine.EngineHost.RegisterCommand("server", Command);
        }

        public static void Command(string[] args)
        {
            string sub = args.Length > 0 ? args[0] : "status";
            GameRoom room = rooms.FirstOrDefault(r => r.Links.Count > 0);
            Link player = room == null ? null : room.Links.FirstOrDefault(l => l.Snake != null) ?? room.Links[0];
            if (sub == "outdated")
            {
                refuseNextJoin = true;
                Print("the next join is refused as client-outdated");
            }
            else if (sub == "drop")
            {
                foreach (Link link in links.ToList())
                {
                    Close(link);
                    link.Client.Receive(StatusCode.TimeoutDisconnect);
                }
                Print("connections dropped");
            }
            else if (room == null)
            {
                Print(links.Count + " connection(s), no room");
            }
            else if (sub == "status")
            {
                foreach (Link link in room.Links) Print(room.Name + " actor " + link.ActorNr + " tick " + link.Tick + (link.Snake == null ? " no snake" : " " + Describe(link.Snake)));
                if (room.Bot != null) Print(room.Name + " bot " + room.Bot.Id + " " + Describe(room.Bot));
                Print(room.Food.Count + " food, " + room.Coins.Count + " coin(s)");
            }
            else if (sub == "coin")
            {
                int[] tile = Tile(args, 1, player);
                room.Coins.Add(new[] { room.NextCoinId++, tile[0], tile[1] });
                foreach (Link link in room.Links) link.Client.Receive(Event(SpawnCoin, link.ActorNr, CoinSnapshot(room, link.Tick)));
                Print("coin " + (room.NextCoinId - 1) + " at " + tile[0] + "," + tile[1]);
            }
            else if (sub == "pickup")
            {
                int[] coin = args.Length > 1 ? room.Coins.Find(c => c[0] == int.Parse(args[1])) : room.Coins.LastOrDefault();
                if (coin == null || player.Snake == null) { Print("no coin or no snake"); return; }
                PickupCoin(player, coin);
                Print("coin " + coin[0] + " picked up by actor " + player.ActorNr);
            }
            else if (sub == "ranking")
            {
                foreach (Snake s in Snakes(room).OrderByDescending(s => s.Score)) SendToRoom(room, Event(RoomRankingUpdate, s.Id, new object[] { s.Id, s.Nickname, s.Score }));
                Print("room ranking sent");
            }
            else if (sub == "rank")
            {
                foreach (Link link in room.Links.Where(l => l.Snake != null))
                {
                    int rank = args.Length > 1 ? int.Parse(args[1]) : Snakes(room).OrderByDescending(s => s.Score).ToList().IndexOf(link.Snake);
                    link.Client.Receive(Event(PlayerRankUpdate, link.ActorNr, new object[] { rank }));
                    Print("actor " + link.ActorNr + " rank " + rank);
                }
            }
            else if (sub == "snake")
            {
                BotCommand(room, player, args);
            }
            else if (sub == "kill")
            {
                if (room.Bot == null || player.Snake == null) { Print("needs the other snake (server snake spawn) and a snake to kill"); return; }
                player.Snake.Tick = ++player.Tick;
                Print("actor " + player.ActorNr + " killed by bot " + room.Bot.Id);
                Die(room, player.Snake, HitOtherSnake, room.Bot);
            }
            else if (sub == "switchid")
            {
                if (room.Bot == null || args.Length < 2) { Print("usage: server switchid <new id> (switches the other snake's id)"); return; }
                SendToRoom(room, Event(SwitchActorId, room.Bot.Id, new object[] { int.Parse(args[1]) }));
                Print("bot " + room.Bot.Id + " is now " + args[1]);
                room.Bot.Id = int.Parse(args[1]);
            }
            else if (sub == "debug")
            {
                string op = args.Length > 1 ? args[1] : "log";
                Vector2 at = player.Snake != null ? player.Snake.Body[0] : new Vector2(Config.MapWidth / 2f, Config.MapHeight / 2f);
                object[] content = op == "box" ? new object[] { DebugBox, at.X, 0.5f, at.Y, 0.5f, 0.5f, 0.5f, 1f, 0f, 0f, 1f, 5f }
                    : op == "arrow" ? new object[] { DebugArrow, at.X, 0.5f, at.Y, 0f, 0f, 1f, 0f, 1f, 0f, 1f, 5f }
                    : new object[] { DebugLog, string.Join(" ", args.Skip(2)) };
                SendToRoom(room, Event(DebugInfo, 0, content));
                Print("debug " + op + " sent");
            }
            else
            {
                Print("subcommands: status, coin [col row], pickup [id], ranking, rank [n], snake spawn [col row dir] | move <dir 0-3> [steps] | leave, kill, switchid <id>, debug log <text> | box | arrow, outdated, drop");
            }
        }

        private static void BotCommand(GameRoom room, Link player, string[] args)
        {
            string op = args.Length > 1 ? args[1] : "spawn";
            if (op == "spawn")
            {
                if (room.Bot != null) { Print("bot " + room.Bot.Id + " is already there"); return; }
                int[] spawn = args.Length > 4 ? new[] { int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]) } : Config.Bot;
                int id = 1000 + (++botCount);
                room.Bot = NewSnake(id, "Bot " + botCount, player.Snake != null ? player.Snake.Skins : new int[3], spawn);
                SendToRoom(room, Event(SpawnPlayer, id, State(room.Bot)));
                Print("bot " + id + " spawned: " + Describe(room.Bot));
            }
            else if (room.Bot == null)
            {
                Print("no bot (server snake spawn)");
            }
            else if (op == "move")
            {
                if (args.Length > 2) room.Bot.Dir = byte.Parse(args[2]);
                room.Bot.StepsLeft = args.Length > 3 ? int.Parse(args[3]) : 1;
                Print("bot " + room.Bot.Id + " moves " + room.Bot.StepsLeft + " step(s) in direction " + room.Bot.Dir + ", one per move of the player");
            }
            else if (op == "leave")
            {
                var leaveEvent = new EventData { Code = EvLeave };
                leaveEvent.Parameters[ParameterCode.ActorNr] = room.Bot.Id;
                SendToRoom(room, leaveEvent);
                Print("bot " + room.Bot.Id + " left");
                room.Bot = null;
            }
        }

        private static int[] Tile(string[] args, int index, Link player)
        {
            if (args.Length > index + 1) return new[] { int.Parse(args[index]), int.Parse(args[index + 1]) };
            if (player.Snake == null) return new[] { Config.MapWidth / 2, Config.MapHeight / 2 };
            Vector2 ahead = player.Snake.Body[0] + Direction(player.Snake.Dir) * 3;
            return new[] { (int)Math.Floor(ahead.X), (int)Math.Floor(ahead.Y) };
        }

        private static string Describe(Snake s)
        {
            return "'" + s.Nickname + "' head " + s.Body[0].X + "," + s.Body[0].Y + " dir " + s.Dir + " length " + s.Length + " score " + s.Score + " gold " + s.Gold;
        }

        private static void Print(string message)
        {
            Console.WriteLine("server: " + message);
        }
    }
}
