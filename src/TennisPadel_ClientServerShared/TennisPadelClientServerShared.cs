/*
 * Turns a stored match row into two teams of names and a seven-token score string into per-side
 * points, games and sets. It also makes and checks random IDs: a one-letter prefix (M match, P
 * player, A app, X permission, none for points), 20 random characters and a final checksum
 * character. The same generator makes short codes for a person to type and compares typed input
 * with them. The generator is one shared instance, created the first time Instance is read. Team
 * holds one or two names; an unset Name2 means a single player.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using TennisPadelBL;
using TennisPadelApi.Structures.Response;

namespace TennisPadel_ClientServerShared
{
    public class Converters
    {
        /// <summary>
        /// Player1 gets the row's Player1_1 and Player1_2 names and Player2 gets Player2_1 and
        /// Player2_2; a null second name gives a one-name Team.
        /// </summary>
        public static Dictionary<Players, Team> GetNames(RetrieveMatch matchTable)
        {
            return new Dictionary<Players, Team>
            {
                { Players.Player1, new Team(matchTable.Player1_1, matchTable.Player1_2) },
                { Players.Player2, new Team(matchTable.Player2_1, matchTable.Player2_2) },
            };
        }

        /// <summary>
        /// Tokens 0–2 are Player1's points, games and sets, token 3 is skipped, and tokens 4–6 are
        /// Player2's. For example "30 2 1 x 15 3 0" gives Player1 30/2/1 and Player2 15/3/0. A
        /// token that is not an integer makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public static Dictionary<Players, PlayerScore> GetScores(string pointsGamesSetsP1P2)
        {
            if (string.IsNullOrEmpty(pointsGamesSetsP1P2))
            {
                throw new Exception("Invalid score format");
            }
            string[] split = pointsGamesSetsP1P2.Split(" ");
            // The split is on one space, so a doubled space adds an empty token and the string is
            // rejected here or fails to convert.
            if (split.Length != 7)
            {
                throw new Exception("Invalid score format");
            }

            var scores = new Dictionary<Players, PlayerScore>
            {
                { Players.Player1, new PlayerScore() },
                { Players.Player2, new PlayerScore() },
            };
            scores[Players.Player1].Points = Convert.ToInt32(split[0]);
            scores[Players.Player1].Games = Convert.ToInt32(split[1]);
            scores[Players.Player1].Sets = Convert.ToInt32(split[2]);
            scores[Players.Player2].Points = Convert.ToInt32(split[4]);
            scores[Players.Player2].Games = Convert.ToInt32(split[5]);
            scores[Players.Player2].Sets = Convert.ToInt32(split[6]);
            return scores;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Any value other than Player1 maps to Player1.
        /// </summary>
        public static Players Other(this Players player)
        {
            return player == Players.Player1 ? Players.Player2 : Players.Player1;
        }
    }

    public class PlayerScore
    {
        public PlayerScore() { }
        /// <summary>
        /// Copies all three counters, so later changes to the copy leave the source unchanged.
        /// </summary>
        public PlayerScore(PlayerScore playerScore)
        {
            Points = playerScore.Points;
            Games = playerScore.Games;
            Sets = playerScore.Sets;
        }

        public int Points { get; set; }
        public int Games { get; set; }
        public int Sets { get; set; }

        /// <summary>
        /// True once any counter is above zero, so a fresh 0/0/0 score is false.
        /// </summary>
        public bool Any
        {
            get { return Points + Games + Sets > 0; }
        }
    }

    public class RandomStringGenerator
    {
        /// <summary>
        /// The layout is 21 uppercase letters at indexes 0–20, digits at 21–30 and lowercase
        /// letters from 31 to the end, 54 characters in all. GetRandomCode picks its ranges by
        /// these fixed indexes, so adding or removing a character shifts every range.
        /// </summary>
        private readonly string validLettersForCode;
        /// <summary>
        /// All 62 letters and digits. Every ID character must be in this alphabet, and the checksum
        /// is one of these characters.
        /// </summary>
        private readonly string validLettersForId;
        /// <summary>
        /// CompareCode uses this to map typed look-alikes to the characters a code actually uses,
        /// for example 'O' to '0' and 'I' or 'l' to '1'.
        /// </summary>
        private readonly Dictionary<char, char> conversionToValidLetters;
        /// <summary>
        /// The length of the random part. With a prefix and a checksum an ID is 22 characters long;
        /// point IDs have no prefix and are 21.
        /// </summary>
        private const int BaseLength = 20;
        public enum CodeOptions
        {
            All,
            UpperCaseLetters,
            LowerCaseLetters,
            Numbers
        }

        private static RandomStringGenerator instance;
        public static RandomStringGenerator Instance
        {
            get
            {
                if (instance == null) { instance = new RandomStringGenerator(); }
                return instance;
            }
        }
        
        private RandomStringGenerator()
        {
            validLettersForCode = "ACDEFHJKLMNPQRTUVWXYZ"
                + "0123456789abcdefhijkmnoprstuvwxyz";
            conversionToValidLetters = new Dictionary<char, char>
            {
                { 'I', '1' }, { 'O', '0' }, { 'S', '5' }, { 'G', '6' }, { 'B', '8' }, { 'l', '1' },  { 'g', '9' }
            };
            validLettersForId = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"
                + "0123456789abcdefghijklmnopqrstuvwxyz";
        }
        /// <summary>
        /// Adds up each character's index in the ID alphabet and returns the character at sum mod
        /// 62. For example, "AB" sums to 0+1=1 and gives 'B'. The prefix is part of the sum. A
        /// character outside the alphabet throws, and IsValidId turns that into false.
        /// </summary>
        private char GetChecksum(string id)
        {
            int sum = 0;
            foreach (char c in id)
            {
                int index = validLettersForId.IndexOf(c);
                if (index == -1) { throw new Exception("Invalid id"); }
                sum += index;
            }
            return validLettersForId[sum % validLettersForId.Length];
        }
        /// <summary>
        /// Looks at each place where the prefix occurs and takes the 22 characters starting there.
        /// It returns the first window whose checksum matches, or null. If a match fails it moves
        /// one character on, so a stray prefix letter in front of a real ID does not hide it.
        /// </summary>
        private string ParseIdFromString(string fragmentWithId, char requiredPrefix)
        {
            if (fragmentWithId == null) { return null; }
            int startIdx = 0;
            while (true)
            {
                int idx = fragmentWithId.IndexOf(requiredPrefix, startIdx);
                // Any later occurrence lies further right, so once a window runs past the end none
                // can fit and the search stops.
                if (idx == -1 || idx + 22 > fragmentWithId.Length) { return null; }
                string matchFragment = fragmentWithId[idx..(idx + 22)];
                if (IsValidId(matchFragment, requiredPrefix)) { return matchFragment; }
                else { startIdx = idx + 1; }
            }
        }
        /// <summary>
        /// The expected length is 22 with a prefix and 21 without. The last character must equal
        /// GetChecksum of all the characters before it, prefix included. Null, blank, a wrong
        /// length or a wrong prefix return false before any checksum work.
        /// </summary>
        private bool IsValidId(string checksummedId, char? requiredPrefix)
        {
            int idLength = 1 + BaseLength + 1;
            if (requiredPrefix == null) { --idLength; }
            if (string.IsNullOrWhiteSpace(checksummedId)
                || (requiredPrefix != null && !checksummedId.StartsWith((char)requiredPrefix))
                || checksummedId.Length != idLength) { return false; }
            string id = checksummedId[0..^1];
            char checksum = checksummedId[^1];
            try
            {
                return checksum == GetChecksum(id);
            }
            catch
            {
                // A character outside the ID alphabet makes GetChecksum throw; here that means the
                // ID is not valid.
                return false;
            }
        }
        
        public string GetMatchId()
        {
            return GetRandomString('M');
        }

        /// <summary>
        /// check for validity: because I provided it
        /// </summary>
        /// <param name="matchId"></param>
        /// <returns></returns>
        public bool IsValidMatchId(string matchId)
        {
            return IsValidId(matchId, 'M');
        }

        public string GetPlayerId()
        {
            return GetRandomString('P');
        }

        public bool IsValidPlayerId(string playerId)
        {
            return IsValidId(playerId, 'P');
        }

        public string ParsePlayerIdFromString(string fragmentWithId)
        {
            return ParseIdFromString(fragmentWithId, 'P');
        }

        public string GetAppId()
        {
            return GetRandomString('A');
        }

        /// <summary>
        /// check for validity: because I provided it
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public bool IsValidAppId(string appId)
        {
            return IsValidId(appId, 'A');
        }

        public string ParseAppIdFromString(string fragmentWithId)
        {
            return ParseIdFromString(fragmentWithId, 'A');
        }

        public string GetPointId()
        {
            // With no prefix, a point ID is 20 random characters plus a checksum.
            return GetRandomString(null);
        }

        public bool IsValidPointId(string pointId)
        {
            return IsValidId(pointId, null);
        }

        public string GetPermissionId()
        {
            return GetRandomString('X');
        }

        public bool IsValidPermissionId(string permissionId)
        {
            return IsValidId(permissionId, 'X');
        }

        /// <summary>
        /// Draws each character uniformly from the ID alphabet with the cryptographic
        /// RandomNumberGenerator. It puts the prefix first and then appends the checksum, computed
        /// over the prefix and the random part, so IsValidId accepts the result.
        /// </summary>
        private string GetRandomString(char? prefix, int lenghtWoPrefix = BaseLength)
        {
            StringBuilder builder = new(lenghtWoPrefix);
            for (int i = 0; i < lenghtWoPrefix; i++)
            {
                int index = RandomNumberGenerator.GetInt32(validLettersForId.Length);
                builder.Append(validLettersForId[index]);
            }

            var builderWithPrefix = new StringBuilder();
            if (prefix != null) { builderWithPrefix.Append(prefix); }
            builderWithPrefix.Append(builder);
            return builderWithPrefix.Append(GetChecksum(builderWithPrefix.ToString())).ToString();
        }

        /// <summary>
        /// All gives 4 characters from all 54. UpperCaseLetters gives 5 from indexes 0–20, Numbers
        /// gives 7 digits from 21–30, and LowerCaseLetters gives 5 from index 31 on (54−31=23
        /// letters). Each pick is a random value in [0, validLetters) plus startIndex.
        /// </summary>
        public string GetRandomCode(CodeOptions codeOptions)
        {
            int validLetters = validLettersForCode.Length;
            int startIndex = 0;
            int length = 4;
            switch (codeOptions)
            {
                case CodeOptions.UpperCaseLetters:
                    validLetters = 21;
                    length = 5;
                    break;
                case CodeOptions.Numbers:
                    validLetters = 10;
                    startIndex = 21;
                    length = 7;
                    break;
                case CodeOptions.LowerCaseLetters:
                    validLetters = validLettersForCode.Length - 31;
                    startIndex = 31;
                    length = 5;
                    break;
            }
            StringBuilder builder = new(length);
            for (int i = 0; i < length; i++)
            {
                int index = RandomNumberGenerator.GetInt32(validLetters) + startIndex;
                builder.Append(validLettersForCode[index]);
            }
            return builder.ToString();
        }

        /// <summary>  
        /// Check for validity: because it was provided by a human
        /// The code may have been converted from an image 
        /// </summary>  
        public bool CompareCode(string writtenCode, string originalCode)
        {
            // A null writtenCode throws here. Each typed character that is in the conversion table
            // is replaced, so "5O1I" becomes "5011".
            StringBuilder convertedWrittenCode = new StringBuilder(writtenCode.Length);
            foreach (var c in writtenCode)
            {
                if (conversionToValidLetters.TryGetValue(c, out char c2))
                {
                    convertedWrittenCode.Append(c2);
                }
                else
                {
                    convertedWrittenCode.Append(c);
                }
            }
            // string.Equals is ordinal and case-sensitive, so case must match, since codes contain
            // both upper- and lowercase letters.
            return convertedWrittenCode.ToString().Equals(originalCode);
        }
    }

    public class Team
    {
        /// <summary>
        /// An empty Name1 is what the sequence constructor treats as "not yet filled".
        /// </summary>
        public Team() { Name1 = ""; }
        public Team(string name1, string name2 = null)
        {
            Name1 = name1;
            Name2 = name2;
        }

        /// <summary>
        /// The first name fills Name1 and the next fills Name2; a third name throws. An empty
        /// sequence leaves Name1 as "" and Name2 as null.
        /// </summary>
        public Team(IEnumerable<string> names)
        {
            Name1 = "";
            Name2 = null;
            foreach (var name in names)
            {
                if (Name2 != null) { throw new Exception("Maximum number of names is 2"); }
                if (Name1 == "") { Name1 = name; } else { Name2 = name; }
            } 
        }

        public string Name1 { get; set; }
        public string Name2 { get; set; }

        /// <summary>
        /// For example, "Ann" and "Bo" with " / " give "Ann / Bo"; with no Name2 only Name1 is
        /// returned.
        /// </summary>
        public string GetNameString(string separator)
        {
            if (Name2 == null) { return Name1; }
            return Name1 + separator + Name2;
        }

        public bool Contains(string name)
        {
            return Name1 == name || Name2 == name;
        }

        /// <summary>
        /// This compares both names in order, so swapped names are not equal, and a null team
        /// throws. It is an overload, not an override of object.Equals, so default-equality
        /// collections still compare Team objects by reference.
        /// </summary>
        public bool Equals(Team team)
        {
            return team.Name1 == Name1 && team.Name2 == Name2;
        }

        public string this[int index]
        {
            get
            {
                return index switch
                {
                    0 => Name1,
                    1 => Name2,
                    _ => throw new Exception("Index can be either 0 or 1"),
                };
            }
        }

        /// <summary>
        /// Name1 is always included, even when it is empty; Name2 is added only when it is not
        /// null.
        /// </summary>
        public IEnumerable<string> Names()
        {
            List<string> names = [Name1];
            if (Name2 != null) { names.Add(Name2); }
            return names;
        }
    }
}
