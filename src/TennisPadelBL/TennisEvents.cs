/*
 * Small types for the match screen: event data naming a player, a serve marker, and UIOrganizer.
 * UIOrganizer decides whether the two sides are shown swapped and maps each side to its display
 * position.
 */
using TennisPadel_ClientServerShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TennisPadelBL
{
    public class TennisEventArgs : EventArgs
    {
        public TennisEventArgs()
        {
        }

        public TennisEventArgs(Players player)
        {
            Player = player;
        }

        public Players Player { get; set; }
    }

    public class Server
    {
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool First { get; set; } = true;
        public Players Player { get; set; }
    }

    public class UIOrganizer
    {
        public bool Reverse { get; set; }

        /// <summary>
        /// Sets Reverse from the display rule. SERVER swaps when Player2 serves, and PLAYER1 never
        /// swaps. Any other rule is taken as a player name and swaps only if it belongs to
        /// Player2's team; null players or an unknown name give no swap.
        /// </summary>
        public void ChangeServer(Dictionary<Players, Team>? players, Players server, string rule)
        {
            switch (rule)
            {
                case Constants.SERVER:
                    Reverse = server == Players.Player2;
                    break;
                case Constants.PLAYER1:
                    Reverse = false;
                    break;
                default:
                    {
                        if (players == null)
                        {
                            Reverse = false;
                        }
                        else
                        {
                            if (players[Players.Player1].Contains(rule))
                            {
                                Reverse = false;
                            }
                            else if (players[Players.Player2].Contains(rule))
                            {
                                Reverse = true;
                            }
                            else
                            {
                                Reverse = false;
                            }
                        }

                        break;
                    }
            }

        }

        /// <summary>
        /// Maps a side to its display position, e.g. with Reverse on, Player1 is shown in Player2's
        /// place.
        /// </summary>
        public Players Get(Players player)
        {
            if (!Reverse)
            {
                return player;
            }
            else
            {
                return player.Other();
            }
        }
    }
}
