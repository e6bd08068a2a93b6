/*
 * Loads entity templates from a text file. Load tokenizes every line into a token list, takes an
 * optional VERSION pair from its front, and then calls ParseEntityTemplate repeatedly. Each call
 * consumes a name, an icon, a tooltip, any tile or flag keywords, and an eight-token entity
 * description from the front of that list, so the tokens must come in exactly this order. Parsing
 * stops at the first template that cannot be completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CaveIn
{
	/*
	 * CaveIn Entity Templates
	 * 
	 */
    public class EntityTemplate
    {
        public string name;
        public string icon;
        /// <summary>
        /// Parsed with ParseStringToInt, so a non-numeric value becomes 0.
        /// </summary>
        public int tooltip;

        /// <summary>
        /// Replaced by the parsed description, or by null when the description is incomplete.
        /// </summary>
        public EntityDesc desc = new EntityDesc();
        /// <summary>
        /// Stays -1 unless a UserParamN keyword supplies the number that follows it.
        /// </summary>
        public int param1Name = -1;
        public int param2Name = -1;
        public int param3Name = -1;
        public int param4Name = -1;

		/// <summary>
		/// Combines the last tile keyword with Flag_Steam when Steam was given.
		/// </summary>
		public CaveTiles tile;      // cave tile behavior
		/// <summary>
		/// Holds the EntityTemplateFlag bits set by keywords.
		/// </summary>
		public UInt32 flags;         // entity flags
		/// <summary>
		/// Computed as h*31+c over the name's characters with int wraparound. For "AB": 0*31+65 =
		/// 65, then 65*31+66 = 2081.
		/// </summary>
		public int hash;            // name-based hash

	}

    public class EntityTemplates
    {
        /// <summary>
        /// Stays 1 unless the file begins with VERSION. ClearData does not reset it, so a later
        /// Load keeps the previous value when the file has no VERSION.
        /// </summary>
        public int Version = 1;
        private List<EntityTemplate> entityTemplates = new List<EntityTemplate>();
        
        public List<EntityTemplate> TemplateList
        {
            get { return entityTemplates; }
        }

		public EntityTemplates() { }

        /// <summary>
        /// Empties the template list, leaving Version unchanged.
        /// </summary>
        internal void ClearData()
	    {
            entityTemplates.Clear();
	    }

        /// <summary>
        /// Converts backslashes to forward slashes before the existence check. A missing file
        /// leaves an empty list rather than throwing.
        /// </summary>
        public void Load(string filename) 
	    {
            filename = filename.Replace('\\', '/');
            if (System.IO.File.Exists(filename) == false)
            {
                ClearData();
                return;
            }

		    // tokenizer information
		    bool bInToken = false;
		    string str;
		    // Characters accumulate here until a separator ends the token. A token still pending
		    // at the end of a line is flushed there.
		    string token = string.Empty;

		    // keep track of file type and curr token list
		    List<string>[] tokens = new List<string>[5];
            tokens[0] = new List<string>();
            tokens[1] = new List<string>();
            tokens[2] = new List<string>();
            tokens[3] = new List<string>();
            tokens[4] = new List<string>();
		    EntityTemplateFileSection currSection = EntityTemplateFileSection.Templates;

		    
            System.IO.StreamReader file = new System.IO.StreamReader(filename);

            while((str = file.ReadLine()) != null)
		    {
			    for(int count = 0; count < str.Length; count++)
			    {
                    char ch = str[count];

				    // An opening quote starts a quoted token. The quote character itself is not
				    // kept.
				    if(ch == '\"' && !bInToken)
				    {
					    bInToken = true;
                        continue;
				    }

				    // Outside quotes, a semicolon, space or tab (9) ends a token. A quote always
				    // ends one, so inside quotes spaces and semicolons are kept. ReadLine strips
				    // '\n', so that case does not arise.
				    if((bInToken == false && (ch == ';' || ch == ' ' || ch == 9)) ||
					    ch == '\n' || ch == '\"')
				    {
					    // add token
					    if(token.Length > 0 || bInToken)
					    {
						    AddToken(ref currSection, ref tokens, token);
						    token = string.Empty;
						    bInToken = false;
					    }

					    // An unquoted semicolon makes the rest of the line a comment.
					    if(ch == ';') break;					// comment to next newline character
					    if(ch == '\n') break;
				    }
				    else
				    {
                        token += ch;
				    }				    
			    }

			    // A quote left open at the end of a line ends the token there; it does not
			    // continue onto the next line.
			    if(token.Length > 0 || bInToken)
			    {
                    AddToken(ref currSection, ref tokens, token);
                    token = string.Empty;
                    bInToken = false;
			    }
		    }
            file.Close();

            // The old templates are dropped only after the file has been read.
            ClearData();

		    // check data
		    List<string> templateTokens = tokens[(int)EntityTemplateFileSection.Templates];

		    // version, if it exists
		    if(templateTokens.Count > 1 && templateTokens[0] == "VERSION")
		    {
                Version = Int32.Parse(templateTokens[1], System.Globalization.CultureInfo.InvariantCulture);

			    // erase version
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
		    }

		    // parse templates
		    // continues to parse-in templates until it's out of values
		    EntityTemplate e = ParseEntityTemplate(ref tokens[(int)EntityTemplateFileSection.Templates]);
		    // The loop ends when fewer than 4 tokens remain or a description is incomplete. Any
		    // tokens left over are ignored.
		    while (e != null)
		    {
			    // add template to the global list
			    entityTemplates.Add(e);

			    e = ParseEntityTemplate(ref tokens[(int)EntityTemplateFileSection.Templates]);
		    }	    
	    }

	    internal void AddToken(ref EntityTemplateFileSection currSection, ref List<string>[] tokenList, string token)
	    {
		    // A section marker switches sections and is not stored as a token.
		    if(token == "[TEMPLATES]") 	{	currSection = EntityTemplateFileSection.Templates;		return;	}

		    tokenList[(int)currSection].Add(token);
	    }

        /// <summary>
        /// Returns 0 for any string Int32.Parse rejects. For example, "12" gives 12, while "1.5"
        /// and "x" give 0.
        /// </summary>
        internal int ParseStringToInt(string str)
        {
            int nParam;
            try
            {
                nParam = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                nParam = 0;
            }

            return nParam;
        }

        internal void ParseParamToken(string strParam, out double fParam)
        {
            // Replaces every 'f' with '0', so "1.5f" parses as "1.50", which is 1.5. If parsing
            // fails, it retries as an integer and falls back to 0.
            string strConv = strParam.Replace('f', '0');

            try
            {
                fParam = float.Parse(strConv, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                int n;
                try
                {
                    n = Int32.Parse(strConv, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    n = 0;
                }

                fParam = (float)n;
            }
        }

        /// <summary>
        /// Needs at least 8 tokens in the order type, x, y, z, param1 to param4. x and z are parsed
        /// as integers and the other values through ParseParamToken. Unrecognised type names become
        /// Unknown.
        /// </summary>
        internal EntityDesc ParseEntityDesc(ref List<string> entityTokens)
	    {
             // the rest of this function is a mess O_o
		    // hindsight is 20/20 :)

		    if(entityTokens.Count > 7)
		    {
                string strType = entityTokens[0];

			    EntityDesc desc = new EntityDesc();

			    if(strType == "PLAYER" || strType == "MINER") 					desc.type = EntityType.Miner;
                else if (strType == "TRIGGER_CAMERA") desc.type = EntityType.Trigger_Camera;
                else if (strType == "TRIGGER_CAMERASHAKE") desc.type = EntityType.Trigger_CameraShake;
                else if (strType == "TRIGGER_COLLAPSE") desc.type = EntityType.Trigger_Collapse;
                else if (strType == "TRIGGER_EXITLEVEL") desc.type = EntityType.Trigger_ExitLevel;
                else if (strType == "TRIGGER_PLAYERSELECT") desc.type = EntityType.Trigger_PlayerSelect;
                else if (strType == "TRIGGER_TEXT") desc.type = EntityType.Trigger_Text;
                else if (strType == "TRIGGER_CAVEIN") desc.type = EntityType.Trigger_CaveIn;
                else if (strType == "TRIGGER_SURVIVAL") desc.type = EntityType.Trigger_Survival;
                else if (strType == "TRIGGER_BLACKOUT") desc.type = EntityType.Trigger_BlackOut;
                else if (strType == "TRIGGER_SPAWNROCK") desc.type = EntityType.Trigger_SpawnRock;
                else if (strType == "TRIGGER_PUSHER") desc.type = EntityType.Trigger_Pusher;
                else if (strType == "TRIGGER_KICKME") desc.type = EntityType.Trigger_KickMe;
                else if (strType == "TRIGGER_PUSHME") desc.type = EntityType.Trigger_PushMe;
                else if (strType == "TRIGGER_USEME") desc.type = EntityType.Trigger_UseMe;
                else if (strType == "TRIGGER_CRUMBLER") desc.type = EntityType.Trigger_Crumbler;
                else if (strType == "ROCK") desc.type = EntityType.Rock;
                else if (strType == "ROCK_THROWER") desc.type = EntityType.RockThrower;
                else if (strType == "ROCKTHROWER") desc.type = EntityType.RockThrower;
                else if (strType == "DYNAMITE") desc.type = EntityType.Dynamite;
                else if (strType == "LIGHTRAY") desc.type = EntityType.LightRay;
                else if (strType == "PITTILE") desc.type = EntityType.PitTile;
                else if (strType == "DIAMOND") desc.type = EntityType.Diamond;
                else if (strType == "STEAM") desc.type = EntityType.Steam;
                else if (strType == "GASCLOUD") desc.type = EntityType.GasCloud;
                else if (strType == "EXTRALIFE") desc.type = EntityType.ExtraLife;
                else if (strType == "COLLAPSE") desc.type = EntityType.Collapse;
                else if (strType == "NONE") desc.type = EntityType.Unknown;
                else if (strType == "UNKNOWN") desc.type = EntityType.Unknown;
                else desc.type = EntityType.Unknown;

                desc.x = ParseStringToInt(entityTokens[1]);
                desc.z = ParseStringToInt(entityTokens[3]);
                ParseParamToken(entityTokens[2], out desc.y);
                ParseParamToken(entityTokens[4], out desc.param1);
                ParseParamToken(entityTokens[5], out desc.param2);
                ParseParamToken(entityTokens[6], out desc.param3);
                ParseParamToken(entityTokens[7], out desc.param4);

                // Exactly the eight description tokens are consumed, leaving the list at the next
                // template's name.
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);

			    return desc;
		    }

		    // With fewer than 8 tokens nothing is consumed, and the caller treats the template as
		    // incomplete.
		    return null;
	    }

        internal EntityTemplate ParseEntityTemplate(ref List<string> entityTokens)
        {
            // Returns null when fewer than 4 tokens remain, one short of a name, an icon, a
            // tooltip and a description type.
            if (entityTokens.Count < 4) return null;

            EntityTemplate e = new EntityTemplate();
                
            // set global info
            e.name = entityTokens[0];
            e.icon = entityTokens[1];
            e.tooltip = ParseStringToInt(entityTokens[2]);

            // erase
            entityTokens.RemoveAt(0);
            entityTokens.RemoveAt(0);
            entityTokens.RemoveAt(0);

            // save template tile, flags
            CaveTiles tile = CaveTiles.Flat;
            // Steam is kept apart from the tile type so that it can be combined with it. The other
            // tile keywords replace one another, and the last one wins. For example, "Pit Steam"
            // gives 2|8192 = 8194, while "Pit NoDrop" gives just Flag_NoDrop (256).
            CaveTiles tileAdj = CaveTiles.Flat;
            UInt32 flag = 0;

            bool bEndOfKeywords = false;
            // The first token that is not a keyword ends this loop and is left in place as the
            // description's type name.
            while (!bEndOfKeywords && entityTokens.Count != 0)
            {
                string token = entityTokens[0]; // TOKEN

                if (token == "Flat") tile = CaveTiles.Flat;
                else if (token == "FlatAlt") tile = CaveTiles.Flag_AltColor;
                else if (token == "Pit") tile = CaveTiles.Pit;
                else if (token == "Wall") tile = CaveTiles.Wall;
                else if (token == "Stalagtite") tile = CaveTiles.Stalactite;
                else if (token == "NoDrop") tile = CaveTiles.Flag_NoDrop;
                else if (token == "Steam") tileAdj = CaveTiles.Flag_Steam;
                else if (token == "Solid") flag |= (UInt32)EntityTemplateFlag.Solid;
                else if (token == "Singleton") flag |= (UInt32)EntityTemplateFlag.Singleton;
                else if (token == "PlacementAnywhere") flag |= (UInt32)EntityTemplateFlag.PlacementAnywhere;
                else if (token == "UserParam1") { flag |= (UInt32)EntityTemplateFlag.User_Param1; e.param1Name = ParseStringToInt(entityTokens[1]); entityTokens.RemoveAt(0); }
                else if (token == "UserParam2") { flag |= (UInt32)EntityTemplateFlag.User_Param2; e.param2Name = ParseStringToInt(entityTokens[1]); entityTokens.RemoveAt(0); }
                else if (token == "UserParam3") { flag |= (UInt32)EntityTemplateFlag.User_Param3; e.param3Name = ParseStringToInt(entityTokens[1]); entityTokens.RemoveAt(0); }
                else if (token == "UserParam4") { flag |= (UInt32)EntityTemplateFlag.User_Param4; e.param4Name = ParseStringToInt(entityTokens[1]); entityTokens.RemoveAt(0); }
                else { bEndOfKeywords = true; continue; }

                // Removes the keyword. The UserParamN branches have already removed their value
                // token, and they need one to follow the keyword.
                entityTokens.RemoveAt(0);
            }

            // save entity information; a template without a whole description is not one
            e.desc = ParseEntityDesc(ref entityTokens);
            if (e.desc == null) return null;

            // save template flags
            e.flags = flag;

            // save overall flag
            e.tile = tile | tileAdj;

            // save hash
            e.hash = e.name.Aggregate(0, (h, c) => h * 31 + c);

            // return entity
            return e;
        }
    }
}
