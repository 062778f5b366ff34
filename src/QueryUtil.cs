/*
 * Queries a SWAT server with several protocols in turn and returns the first result that is not
 * null, recording which protocol worked in the ref argument so a later call tries that one first.
 */
using System;
using System.Collections.Generic;
using SWAT4Lib.Query;

namespace S4Launcher
{
	class QueryUtil
	{
		public enum QueryType
		{
			UNREAL,
			GAMESPY1,
			GAMESPY2,
			ADMIN_MOD1
		}

		/// <summary>
		/// Performs SWAT server queries, returning the first one to succeed.
		/// </summary>
		/// <param name="queryPort">must be the query port (base port + 1)</param>
		public static Dictionary<string, string> JoinQuery(string ip, int queryPort, ref QueryType? preferred)
		{
			List<QueryType> types = new List<QueryType>((QueryType[])Enum.GetValues(typeof(QueryType)));
			if (preferred != null)
			{
				// Moves the preferred protocol to the front, e.g. GAMESPY2 gives the order
				// GAMESPY2, UNREAL, GAMESPY1, ADMIN_MOD1.
				_ = types.Remove(preferred.Value);
				types.Insert(0, preferred.Value);
			}

			foreach (QueryType type in types)
			{
				switch (type)
				{
					case QueryType.UNREAL:
						// info
						Dictionary<string, string> info = new Unreal(ip, queryPort + 1, Unreal.Command.STATUS).Query();
						if (info != null)
						{
							// appends rules to the results, if applicable
							Dictionary<string, string> rules = new Unreal(ip, queryPort + 1, Unreal.Command.RULES).Query();
							if (rules != null)
							{
								foreach (KeyValuePair<string, string> pair in rules)
								{
									// Rule keys get a "RULE_" prefix so they sit apart from the
									// status keys in the same dictionary.
									info.Add("RULE_" + pair.Key, pair.Value);
								}
							}
						}
						if (info != null)
						{
							preferred = type;
							return info;
						}
						break;
					case QueryType.GAMESPY1:
						Dictionary<string, string> standard = new Gamespy1(ip, queryPort).Query();
						if (standard != null)
						{
							preferred = type;
							return standard;
						}
						break;
					case QueryType.ADMIN_MOD1:
						Dictionary<string, string> adminMod = new Gamespy1_AMv1(ip, queryPort).Query();
						if (adminMod != null)
						{
							preferred = type;
							return adminMod;
						}
						break;
					case QueryType.GAMESPY2:
						Dictionary<string, string> spy2 = new Gamespy2(ip, queryPort).Query();
						if (spy2 != null)
						{
							preferred = type;
							return spy2;
						}
						break;
				}
			}
			// When every protocol fails, the preference is cleared so the next call starts from
			// the default order.
			preferred = null;
			return null;
		}
	}
}
