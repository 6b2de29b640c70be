/*
 * Reads and writes a scenario's succession definitions as an XML file named elements.xml, with
 * tile thumbnails optionally kept as PNG bytes in a separate icons.dat file. Load walks the XML
 * with one forward-only XmlTextReader that is passed down through LoadSuccession, LoadVegetation,
 * LoadTerrainTile and the smaller element loaders. Each loader starts on its own start tag, reads
 * its attributes, and consumes everything up to its matching end tag, so the caller's loop resumes
 * after it. The icons.dat stream is shared the same way: Save appends each PNG and records its
 * offset and length, and LoadIcon seeks back to them. Save can write three format versions;
 * versions 0 and 1 use the element names the loaders here recognise.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using System.Globalization;

/// <summary>
/// All members are static and keep no state between calls; the reader, writer and image stream are
/// passed in as parameters or created locally.
/// </summary>
public static class JVegetationFile {
    #region helper functions
    /// <summary>
    /// Load an icon from a xml element
    /// </summary>
    private static Texture2D LoadIcon(XmlTextReader reader, FileStream imageStream) {
        Texture2D icon = null;
        if (!reader.IsEmptyElement) {
            // ReadElementString consumes the text and the end tag, leaving the reader on the node
            // after the image element; the caller depends on this.
            string str = reader.ReadElementString().Trim();
            byte[] bytes = Convert.FromBase64String(str);
            icon = new Texture2D(4, 4, TextureFormat.RGB24, false);
            icon.LoadImage(bytes);
        } else {
            // In this form both attributes are required; a missing one makes GetAttribute return
            // null and this line throw, and a non-integer makes int.Parse throw.
            int offset = int.Parse(reader.GetAttribute("offset").ToString());
            int length = int.Parse(reader.GetAttribute("length").ToString());
            // Only lengths from 1 to 1048576 bytes (1 MiB) at a non-negative offset are read; any
            // other pair leaves icon null, so the tile simply has no thumbnail.
            if (length > 0 && offset >= 0 && length <= 1048576) {
                imageStream.Seek(offset, SeekOrigin.Begin);
                byte[] bytes = new byte[length];
                imageStream.Read(bytes, 0, length);
                icon = new Texture2D(4, 4, TextureFormat.RGB24, false);
                icon.LoadImage(bytes);
            }
        }
        return icon;
    }

    /// <summary>
    /// Load a tile type form a XML element
    /// </summary>
    private static JXTerrainTile LoadTerrainTile(XmlTextReader reader, FileStream imageStream) {
        JXTerrainTile tile = new JXTerrainTile();
        tile.am0 = float.Parse(reader.GetAttribute("splat0"), CultureInfo.InvariantCulture);
        tile.am1 = float.Parse(reader.GetAttribute("splat1"), CultureInfo.InvariantCulture);
        tile.am2 = float.Parse(reader.GetAttribute("splat2"), CultureInfo.InvariantCulture);

        // Highest detail prototype index seen so far; it stays -1 when no detail matches, which
        // gives the counts array below a length of 0.
        int maxDetailIndex = -1;
        List<int> extraTextures = new List<int>();
        if (!reader.IsEmptyElement) {
            List<JXTerrainTileTreeData> trees = new List<JXTerrainTileTreeData>();
            List<JXTerrainTileObjectData> objects = new List<JXTerrainTileObjectData>();
            Dictionary<int, int> details = new Dictionary<int, int>();

            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;

                // load image data if present
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "image") {
                    // Load passes a null stream in game mode, with thumbnails off, or when
                    // icons.dat is absent; the image element is then left unread and its nodes
                    // fall through the checks below.
                    if (imageStream != null) {
                        tile.icon = LoadIcon(reader, imageStream);
                    }
                    // LoadIcon may have moved the reader past the image end tag, so the node type
                    // is read again. The node now under the reader is tested below in this same
                    // pass instead of being skipped by the next Read.
                    nType = reader.NodeType;
                }

                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "tree") {
                    JXTerrainTileTreeData tree = new JXTerrainTileTreeData();
                    tree.x = float.Parse(reader.GetAttribute("x"), CultureInfo.InvariantCulture);
                    tree.y = float.Parse(reader.GetAttribute("y"), CultureInfo.InvariantCulture);
                    tree.r = float.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);

                    // A tree without a prototypeName attribute keeps index -1 and is discarded by
                    // the check below, together with trees whose name JElements cannot find.
                    int prototypeIndex = -1;
                    string prototypeName = reader.GetAttribute("prototypeName");
                    if (prototypeName != null) {
                        prototypeIndex = JElements.FindTreePrototype(prototypeName);
                    }

                    if (prototypeIndex >= 0) {
                        tree.prototypeIndex = prototypeIndex;
                        // The size and colour attributes are parsed only for trees that are kept,
                        // so a dropped tree may lack them without causing an error.
                        tree.minHeight = float.Parse(reader.GetAttribute("minHeight"), CultureInfo.InvariantCulture);
                        tree.maxHeight = float.Parse(reader.GetAttribute("maxHeight"), CultureInfo.InvariantCulture);
                        tree.minWidthVariance = float.Parse(reader.GetAttribute("minWidthVariance"), CultureInfo.InvariantCulture);
                        tree.maxWidthVariance = float.Parse(reader.GetAttribute("maxWidthVariance"), CultureInfo.InvariantCulture);
                        tree.colorFrom = JStringUtils.StringToColor(reader.GetAttribute("fromColour"));
                        tree.colorTo = JStringUtils.StringToColor(reader.GetAttribute("toColour"));
                        trees.Add(tree);
                    }
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "object") {
                    JXTerrainTileObjectData obj = new JXTerrainTileObjectData();
                    obj.x = float.Parse(reader.GetAttribute("x"), CultureInfo.InvariantCulture);
                    obj.y = float.Parse(reader.GetAttribute("y"), CultureInfo.InvariantCulture);
                    obj.r = float.Parse(reader.GetAttribute("r"), CultureInfo.InvariantCulture);
                    obj.angle = float.Parse(reader.GetAttribute("angle"), CultureInfo.InvariantCulture);
                    // Objects follow the same rule as trees: an object with no name, or a name
                    // FindObject cannot resolve, is skipped.
                    int index = -1;
                    string objectName = reader.GetAttribute("name");
                    if (objectName != null) {
                        index = JElements.FindObject(objectName);
                    }
                    if (index >= 0) {
                        obj.index = index;
                        obj.minHeight = float.Parse(reader.GetAttribute("minHeight"), CultureInfo.InvariantCulture);
                        obj.maxHeight = float.Parse(reader.GetAttribute("maxHeight"), CultureInfo.InvariantCulture);
                        obj.minWidthVariance = float.Parse(reader.GetAttribute("minWidthVariance"), CultureInfo.InvariantCulture);
                        obj.maxWidthVariance = float.Parse(reader.GetAttribute("maxWidthVariance"), CultureInfo.InvariantCulture);
                        objects.Add(obj);
                    }
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "detail") {
                    int index = -1;
                    string detailName = reader.GetAttribute("name");
                    if (detailName != null) {
                        index = JElements.FindDetailPrototype(detailName);
                    }
                    if (index >= 0) {
                        // Counts are keyed by prototype index. If the same prototype appears
                        // twice, the first count is kept and later ones are ignored;
                        // maxDetailIndex is unaffected because the index is the same.
                        int amount = int.Parse(reader.GetAttribute("count"));
                        maxDetailIndex = Mathf.Max(maxDetailIndex, index);
                        if (!details.ContainsKey(index)) {
                            details.Add(index, amount);
                        }
                    }
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "tilelayer") {
                    string textureName = reader.GetAttribute("name");
                    // Tile layers are resolved by material name only; a name that
                    // FindIndexOfExtraTileLayer does not resolve is skipped.
                    int index = JElements.FindIndexOfExtraTileLayer(textureName);
                    if (index >= 0) {
                        extraTextures.Add(index);
                    }
                } else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "tile") {
                    break;
                }
            }

            tile.trees = trees.ToArray();
            tile.objects = objects.ToArray();
            // The array is sized to the highest index rather than to the number of entries, and
            // unlisted prototypes stay 0. Example: details at indexes 2 and 5 give an array of
            // length 6, with counts at [2] and [5] and zeros elsewhere.
            tile.detailCounts = new int[maxDetailIndex + 1];
            foreach (KeyValuePair<int, int> pair in details) {
                tile.detailCounts[pair.Key] = pair.Value;
            }
        } else {
            tile.trees = new JXTerrainTileTreeData[0];
            tile.detailCounts = new int[0];
        }
        // extraLayers is set for both empty and non-empty tile elements and is an empty array when
        // no tilelayer matched.
        tile.extraLayers = extraTextures.ToArray();

        return tile;
    }

    /// <summary>
    /// Load a new parameter from a XML element
    /// </summary>
    private static JXVegetation.NewParam LoadNewParam(XmlTextReader reader) {
        JXVegetation.NewParam newParam = new JXVegetation.NewParam();

        string str = reader.GetAttribute("type").ToLower();
        newParam.type = JConfig.GetParamType(str);
        string valueStr = reader.GetAttribute("value");
        // A single value attribute sets both ends of the range; for example, value="40" gives min
        // 40 and max 40.
        if (valueStr != null) {
            // version 0.1.3 compatibility
            newParam.minRange = byte.Parse(valueStr);
            newParam.maxRange = byte.Parse(valueStr);
        } else {
            newParam.minRange = byte.Parse(reader.GetAttribute("min"));
            newParam.maxRange = byte.Parse(reader.GetAttribute("max"));
        }

        // Child content is not used, only skipped up to the closing parameter tag. This leaves the
        // reader on that end tag so the vegetation loop continues with the next sibling. An empty
        // element has no end tag, so nothing is read.
        if (!reader.IsEmptyElement) {
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "parameter") {
                    break;
                }
            }
        }
        return newParam;
    }

    /// <summary>
    /// Load a parameter consition from a XML element
    /// </summary>
    private static JXVegetation.ParamCondition LoadParamCondition(XmlTextReader reader) {
        JXVegetation.ParamCondition  condition = new JXVegetation.ParamCondition ();

        string str = reader.GetAttribute("parameter").ToLower();
        condition.type = EnumExtensions.GetParamType(str);
        condition.minRange = byte.Parse(reader.GetAttribute("min"));
        condition.maxRange = byte.Parse(reader.GetAttribute("max"));

        if (!reader.IsEmptyElement) {
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "condition") {
                    break;
                }
            }
        }
        return condition;
    }

    /// <summary>
    /// Load a parameter delta from a XML element
    /// </summary>
    private static JXVegetation.ParamDelta LoadParamDelta(XmlTextReader reader) {
        JXVegetation.ParamDelta delta = new JXVegetation.ParamDelta();

        delta.type = EnumExtensions.GetParamType(reader.GetAttribute("parameter"));
        delta.delta = int.Parse(reader.GetAttribute("delta"));
        delta.minRange = byte.Parse(reader.GetAttribute("min"));
        delta.maxRange = byte.Parse(reader.GetAttribute("max"));

        if (!reader.IsEmptyElement) {
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "delta") {
                    break;
                }
            }
        }
        return delta;
    }

    /// <summary>
    /// Load a step from a XML element
    /// </summary>
    private static JXVegetation.Step LoadStep(XmlTextReader reader) {
        List<JXVegetation.ParamCondition> conditions = new List<JXVegetation.ParamCondition>();
        JXVegetation.Step step = new JXVegetation.Step();

        step.action = EnumExtensions.GetActionType(reader.GetAttribute("action"));
        // An unknown or missing action becomes GeenActie, so a loaded step never carries
        // UNDEFINED; LoadChange does not do this.
        if (step.action == EActionTypes.UNDEFINED) {
            step.action = EActionTypes.GeenActie;
        }
        // The chance is parsed with the invariant culture, matching Save, so a value such as 0.25
        // reads the same under any system locale.
        step.chance = float.Parse(reader.GetAttribute("chance"), CultureInfo.InvariantCulture);
        // The goto number is stored as given in newVegetation, and Save writes it back unchanged
        // as goto or, in version 2, as target.
        step.newVegetation = int.Parse(reader.GetAttribute("goto"));

        if (!reader.IsEmptyElement) {
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "condition") {
                    JXVegetation.ParamCondition condition = LoadParamCondition(reader);
                    if (condition.type != EParamTypes.UNDEFINED) {
                        conditions.Add(condition);
                    }
                } else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "step") {
                    break;
                }
            }
        }
        step.conditions = conditions.ToArray();
        return step;
    }

    /// <summary>
    /// Load a measure from a XML element
    /// </summary>
    private static JXVegetation.ParamChange LoadChange(XmlTextReader reader) {
        List<JXVegetation.ParamDelta> deltas = new List<JXVegetation.ParamDelta>();
        JXVegetation.ParamChange change = new JXVegetation.ParamChange();

        change.action = EnumExtensions.GetActionType(reader.GetAttribute("action"));
        change.chance = float.Parse(reader.GetAttribute("chance"), CultureInfo.InvariantCulture);

        if (!reader.IsEmptyElement) {
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "delta") {
                    JXVegetation.ParamDelta delta = LoadParamDelta(reader);
                    if (delta.type != EParamTypes.UNDEFINED) {
                        deltas.Add(delta);
                    }
                } else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "change") {
                    break;
                }
            }
        }
        change.deltas = deltas.ToArray();
        return change;
    }

    /// <summary>
    /// Load a vegetation from a XML element
    /// </summary>
    private static JXVegetation LoadVegetation(XmlTextReader reader, FileStream imageStream) {
        JXVegetation vegetation = new JXVegetation();

        vegetation.name = reader.GetAttribute("name");

        string colourStr = reader.GetAttribute("colour");
        int colourCode;

        // The colour is six hex digits in RRGGBB order. For example, "FF8000" parses to 0xFF8000,
        // and the shifts with byte casts give r=255, g=128, b=0, with alpha fixed at 255. A
        // missing or unparsable value leaves colour as the constructor set it.
        if (colourStr != null && Int32.TryParse(colourStr, System.Globalization.NumberStyles.HexNumber, null, out colourCode)) {
            Color32 colour = new Color32((byte)(colourCode >> 16), (byte)(colourCode >> 8), (byte)colourCode, 255);
            vegetation.colour = colour;
        }
        List<JXVegetation.NewParam> newParams = new List<JXVegetation.NewParam>();
        List<JXVegetation.Step> steps = new List<JXVegetation.Step>();
        List<JXVegetation.ParamChange> changes = new List<JXVegetation.ParamChange>();
        List<EActionTypes> measures = new List<EActionTypes>();

        if (!reader.IsEmptyElement) {
            List<JXTerrainTile> tiles = new List<JXTerrainTile>();

            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                // Parameters whose type maps to UNDEFINED are dropped. This separate if is
                // followed by the chain below, which no parameter node matches.
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "parameter") {
                    JXVegetation.NewParam newParam = LoadNewParam(reader);
                    if (newParam.type != EParamTypes.UNDEFINED) {
                        newParams.Add(newParam);
                    }
                }
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "measure") {
                    // Measures are kept even when the type maps to UNDEFINED; a missing type
                    // attribute makes ToLower throw.
                    string str = reader.GetAttribute("type").ToLower();
                    measures.Add(EnumExtensions.GetActionType(str));
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "change") {
                    changes.Add(LoadChange(reader));
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "step") {
                    steps.Add(LoadStep(reader));
                } else if (nType == XmlNodeType.Element && reader.Name.ToLower() == "tile") {
                    tiles.Add(LoadTerrainTile(reader, imageStream));
                } else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "vegetation") {
                    break;
                }
            }
            vegetation.tiles = tiles.ToArray();
        } else {
            vegetation.tiles = new JXTerrainTile[0];
        }
        vegetation.newParams = newParams.ToArray();
        vegetation.changes = changes.ToArray();
        vegetation.steps = steps.ToArray();
        vegetation.acceptableMeasures = measures.ToArray();
        return vegetation;
    }

    /// <summary>
    /// Load a succession from a XML element
    /// </summary>
    private static JXSuccession LoadSuccession(XmlTextReader reader, FileStream imageStream) {
        JXSuccession succ = new JXSuccession();

        succ.name = reader.GetAttribute("name");

        if (!reader.IsEmptyElement) {
            List<JXVegetation> successions = new List<JXVegetation>();
            while (reader.Read()) {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element && reader.Name.ToLower() == "vegetation") {
                    JXVegetation vegetation = LoadVegetation(reader, imageStream);
                    successions.Add(vegetation);
                } else if (nType == XmlNodeType.EndElement && reader.Name.ToLower() == "succession") {
                    break;
                }
            }
            succ.vegetation = successions.ToArray();
        } else {
            succ.vegetation = new JXVegetation[0];
        }

        // Sets the back-reference from each vegetation to its succession, including for
        // successions with no vegetation, and each vegetation's and tile's index.
        foreach (JXVegetation veg in succ.vegetation) {
            veg.succession = succ;
            veg.index = Array.IndexOf(succ.vegetation, veg);
            foreach (JXTerrainTile tile in veg.tiles) {
                tile.vegetation = veg;
                tile.index = Array.IndexOf(veg.tiles, tile);
            }
            // Called after index is set, because a step back to the vegetation itself does not
            // make it unstable.
            veg.UpdateStableParam();
        }
        return succ;
    }
    #endregion

    /// <summary>
    /// Load a file specifying all successions
    /// The file also has to contain all settings for execution of steps etc
    /// </summary>
    public static JXSuccession[] Load(JScenario scenario) {
        string fileName = scenario.scenarioPath + "elements.xml";

        XmlTextReader reader = new XmlTextReader(new StreamReader(fileName));

        FileStream imageStream = null;
        if (!scenario.IsGameMode && JConfig.LOAD_THUMBNAILS && File.Exists(scenario.scenarioPath + "icons.dat")) {
            imageStream = new FileStream(scenario.scenarioPath + "icons.dat", FileMode.Open);
        }

        List<JXSuccession> successions = new List<JXSuccession>();
        int index = 0;
        // Each LoadSuccession call leaves the reader on that succession's end tag, so the next
        // Read continues with the node after it.
        while (reader.Read()) {
            XmlNodeType nType = reader.NodeType;
            if (nType == XmlNodeType.Element && reader.Name.ToLower() == "succession") {
                JXSuccession s = LoadSuccession(reader, imageStream);
                s.index = index++;
                successions.Add(s);
            }
        }
        reader.Close();

        if (imageStream != null) {
            imageStream.Close();
        }

        return successions.ToArray();
    }

    /// <summary>
    /// Store all succession data in a XML file
    /// </summary>
    public static void Save(string path, JScenario scenario) {
        Save(path, scenario, 1);
    }
    
    /// <summary>
    /// Store all successions in a XML file
    /// </summary>
    public static void Save(string path, JScenario scenario, int version) {
        string target = path + Path.DirectorySeparatorChar + "elements.xml";
        FileStream imageStream = null;
        if (JConfig.LOAD_THUMBNAILS) {
            imageStream = new FileStream(path + Path.DirectorySeparatorChar + "icons.dat", FileMode.Create);
        }

        // Running byte position in icons.dat. Each PNG is appended at the current offset; for
        // example, icons of 300 and 512 bytes get offset 0 length 300 and offset 300 length 512.
        int offset = 0;
        XmlTextWriter writer = new XmlTextWriter(target, Encoding.UTF8);
        writer.WriteStartDocument(true);
        writer.WriteStartElement("successions");
        foreach (JXSuccession succ in scenario.successions) {
            writer.WriteStartElement("succession");
            writer.WriteAttributeString("name", succ.name);

            foreach (JXVegetation vegetation in succ.vegetation) {
                writer.WriteStartElement("vegetation");
                writer.WriteAttributeString("name", vegetation.name);
                Color32 colour = vegetation.colour;
                // Each channel is written as two upper-case hex digits, so (255,128,0) gives
                // FF8000. Alpha is not stored, and LoadVegetation restores it as 255.
                writer.WriteAttributeString("colour", colour.r.ToString("X2") + colour.g.ToString("X2") + colour.b.ToString("X2"));

                foreach (EActionTypes action in vegetation.acceptableMeasures) {
                    switch (version) {
                        case 0:
                        case 1:
                            writer.WriteStartElement("measure");
                            // The enum member name is written, and LoadVegetation lower-cases it
                            // before passing it to GetActionType.
                            writer.WriteAttributeString("type", action.ToString());
                            writer.WriteEndElement();
                            break;
                        case 2:
                            // Version 2 lists only actions that have an ActionInfo in the
                            // scenario, under that info's name; GeenActie and UNDEFINED are always
                            // left out.
                            if (action != EActionTypes.GeenActie && action != EActionTypes.UNDEFINED) {
                                JScenario.ActionInfo info = scenario.GetActionInfo(action);
                                if (info != null) {
                                    writer.WriteStartElement("action");
                                    writer.WriteAttributeString("name", info.name);
                                    writer.WriteEndElement();
                                }
                            }
                            break;
                    }
                }
                foreach (JXVegetation.NewParam param in vegetation.newParams) {
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("type", param.type.ToString());
                    writer.WriteAttributeString("min", param.minRange.ToString());
                    writer.WriteAttributeString("max", param.maxRange.ToString());
                    writer.WriteEndElement();
                }
                foreach (JXVegetation.Step step in vegetation.steps) {
                    switch (version) {
                        case 0:
                        case 1:
                            writer.WriteStartElement("step");
                            writer.WriteAttributeString("action", step.action.ToString());
                            // The chance is written with the invariant culture, so LoadStep's
                            // invariant parse reads it back regardless of locale.
                            writer.WriteAttributeString("chance", step.chance.ToString(CultureInfo.InvariantCulture));
                            writer.WriteAttributeString("goto", step.newVegetation.ToString());

                            foreach (JXVegetation.ParamCondition condition in step.conditions) {
                                writer.WriteStartElement("condition");
                                writer.WriteAttributeString("parameter", condition.type.ToString());
                                writer.WriteAttributeString("min", condition.minRange.ToString());
                                writer.WriteAttributeString("max", condition.maxRange.ToString());
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            break;
                        case 2:
                            // Version 2 leaves out steps whose action name begins with Groep_ and
                            // writes no action attribute for GeenActie or UNDEFINED. Other actions
                            // use the scenario's ActionInfo name when there is one, and the enum
                            // name otherwise.
                            if (!step.action.ToString().StartsWith("Groep_")) {
                                writer.WriteStartElement("rule");
                                if (step.action != EActionTypes.GeenActie && step.action != EActionTypes.UNDEFINED) {
                                    JScenario.ActionInfo info = scenario.GetActionInfo(step.action);
                                    if (info != null) {
                                        writer.WriteAttributeString("action", info.name);
                                    } else {
                                        writer.WriteAttributeString("action", step.action.ToString());
                                    }
                                }
                                writer.WriteAttributeString("chance", step.chance.ToString(CultureInfo.InvariantCulture));
                                writer.WriteAttributeString("target", step.newVegetation.ToString());

                                foreach (JXVegetation.ParamCondition condition in step.conditions) {
                                    writer.WriteStartElement("range");
                                    writer.WriteAttributeString("parameter", condition.type.ToString());
                                    writer.WriteAttributeString("low", condition.minRange.ToString());
                                    writer.WriteAttributeString("high", condition.maxRange.ToString());
                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                            }
                            break;

                    }
                }
                foreach (JXVegetation.ParamChange change in vegetation.changes) {
                    switch (version) {
                        case 0:
                        case 1:
                            writer.WriteStartElement("change");
                            writer.WriteAttributeString("action", change.action.ToString());
                            writer.WriteAttributeString("chance", change.chance.ToString(CultureInfo.InvariantCulture));

                            foreach (JXVegetation.ParamDelta delta in change.deltas) {
                                writer.WriteStartElement("delta");
                                writer.WriteAttributeString("parameter", delta.type.ToString());
                                writer.WriteAttributeString("delta", delta.delta.ToString());
                                writer.WriteAttributeString("min", delta.minRange.ToString());
                                writer.WriteAttributeString("max", delta.maxRange.ToString());
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            break;
                        case 2:
                            // Version 2 turns a change into one gradualchange element per delta,
                            // each repeating the change's action and chance, so a change with no
                            // deltas writes nothing. instanceid is the same change object's hash
                            // code, so all deltas of one change share it.
                            foreach (JXVegetation.ParamDelta delta in change.deltas) {
                                writer.WriteStartElement("gradualchange");
                                writer.WriteAttributeString("instanceid", change.GetHashCode().ToString());
                                writer.WriteAttributeString("parameter", delta.type.ToString());
                                if (change.action != EActionTypes.GeenActie && change.action != EActionTypes.UNDEFINED) {
                                    JScenario.ActionInfo info = scenario.GetActionInfo(change.action);
                                    if (info != null) {
                                        writer.WriteAttributeString("action", info.name);
                                    } else {
                                        writer.WriteAttributeString("action", change.action.ToString());
                                    }
                                }
                                writer.WriteAttributeString("low", delta.minRange.ToString());
                                writer.WriteAttributeString("high", delta.maxRange.ToString());
                                writer.WriteAttributeString("delta", delta.delta.ToString());
                                writer.WriteAttributeString("chance", change.chance.ToString(CultureInfo.InvariantCulture));
                                writer.WriteEndElement();
                            }
                            break;
                    }
                }

                foreach (JXTerrainTile tile in vegetation.tiles) {
                    writer.WriteStartElement("tile");
                    writer.WriteAttributeString("splat0", tile.am0.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("splat1", tile.am1.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("splat2", tile.am2.ToString(CultureInfo.InvariantCulture));

                    // An image element is written only when the tile has an icon and icons.dat is
                    // open. It always uses the empty offset/length form, never base64.
                    if (tile.icon != null && imageStream != null) {
                        byte[] bytes = tile.icon.EncodeToPNG();
                        writer.WriteStartElement("image");
                        writer.WriteAttributeString("offset", offset.ToString());
                        writer.WriteAttributeString("length", bytes.Length.ToString());
                        imageStream.Write(bytes, 0, bytes.Length);
                        offset += bytes.Length;

                        writer.WriteEndElement();
                    }

                    foreach (int index in tile.extraLayers) {
                        writer.WriteStartElement("tilelayer");
                        // Layers are saved under their material name, which is what
                        // LoadTerrainTile resolves; the index attribute is written alongside it.
                        writer.WriteAttributeString("name", JElements.GetTileLayerPrototype(index).material.name);
                        writer.WriteAttributeString("index", index.ToString());
                        writer.WriteEndElement();
                    }

                    foreach (JXTerrainTileTreeData tree in tile.trees) {
                        writer.WriteStartElement("tree");
                        writer.WriteAttributeString("x", tree.x.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("y", tree.y.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("r", tree.r.ToString(CultureInfo.InvariantCulture));
                        // prototypeName is what LoadTerrainTile looks up; the prototype index
                        // written next is not read back there.
                        writer.WriteAttributeString("prototypeName", tree.GetName());
                        writer.WriteAttributeString("prototype", tree.prototypeIndex.ToString());
                        writer.WriteAttributeString("minHeight", tree.minHeight.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("maxHeight", tree.maxHeight.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("minWidthVariance", tree.minWidthVariance.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("maxWidthVariance", tree.maxWidthVariance.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("fromColour", JStringUtils.ColorToString(tree.colorFrom));
                        writer.WriteAttributeString("toColour", JStringUtils.ColorToString(tree.colorTo));
                        writer.WriteEndElement();
                    }
                    foreach (JXTerrainTileObjectData obj in tile.objects) {
                        writer.WriteStartElement("object");
                        writer.WriteAttributeString("x", obj.x.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("y", obj.y.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("r", obj.r.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("angle", obj.angle.ToString(CultureInfo.InvariantCulture));
                        // The object name is the key LoadTerrainTile resolves through FindObject;
                        // objectIndex is not read back.
                        writer.WriteAttributeString("name", obj.GetName());
                        writer.WriteAttributeString("objectIndex", obj.index.ToString());
                        writer.WriteAttributeString("minHeight", obj.minHeight.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("maxHeight", obj.maxHeight.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("minWidthVariance", obj.minWidthVariance.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("maxWidthVariance", obj.maxWidthVariance.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }

                    // count tracks the position in detailCounts, which is the detail prototype
                    // index, and only non-zero counts are written. For example, counts [0, 0, 7]
                    // write one detail with index 2 and count 7.
                    int count = 0;
                    foreach (int pcount in tile.detailCounts) {
                        if (pcount > 0) {
                            writer.WriteStartElement("detail");
                            DetailPrototype detail = JElements.GetDetailPrototype(count);

                            string name = null;
                            // A detail prototype uses either a GameObject or a texture; the name
                            // comes from whichever is set, and it is the name LoadTerrainTile
                            // looks up.
                            if (detail.prototype != null) {
                                name = detail.prototype.name;
                            } else {
                                name = detail.prototypeTexture.name;
                            }
                            writer.WriteAttributeString("name", name);
                            writer.WriteAttributeString("index", count.ToString());
                            writer.WriteAttributeString("count", pcount.ToString());
                            writer.WriteEndElement();
                        }
                        count++;
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Close();

        if (imageStream != null) {
            imageStream.Close();
        }
    }
}
