using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Quatania.CDTranslatorMgd;
using Quatania.CADInterfaceMgd;
using Quatania.CADFactoryMgd;
using Quatania.GenericDatoMgd;
using System.Windows.Forms;
using Quatania.CDBIM_Objects;
using Newtonsoft.Json;
using QuataniaIng.IDSDomain.Entities;
using BIM_REGAPPS_MGD;

namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// Holds one editing session: the loaded set dictionaries, the entity and object type being
    /// edited, and the folder paths. A restarted selection uses a new instance, while PropertyInfos
    /// is shared by all instances.
    /// </summary>
    public class PQ_Manager
    {
        /// <summary>
        /// Returns how many property type entries the native library describes; the entry points
        /// call GetPropertyInfo for each index from 0 to that count minus one.
        /// </summary>
        [DllImport("cdifc.dll", EntryPoint = "GetPropertyInfoSize", CharSet = CharSet.Unicode)]
        public static extern int unmgdGetPropertyInfoSize();
        /// <summary>
        /// Fills the type code, name and priority for one index; the name is written into the
        /// caller's StringBuilder, which the entry points create with a capacity of 256 characters.
        /// </summary>
        [DllImport("cdifc.dll", EntryPoint = "GetPropertyInfo", CharSet = CharSet.Unicode)]
        public static extern int unmgdGetPropertyInfo(int index, ref int type, [MarshalAs(UnmanagedType.LPWStr), In, Out]StringBuilder name, ref int priority);
        /// <summary>
        /// Native check of a string value against an IFC type name, with both strings marshalled as
        /// wide strings.
        /// </summary>
        [DllImport("cdifc.dll", EntryPoint = "IsPropertyValid", CharSet = CharSet.Unicode)]
        public static extern bool unmgdIsPropertyValid([MarshalAs(UnmanagedType.LPWStr)] string ifcType, [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// Static cache of native property type descriptions. It stays null until the first entry
        /// point fills it, is then sorted by priority, and is kept for all later instances.
        /// GetPropertyType and GetPropertyTypeDesc query it directly, so one of the Run methods
        /// must have run first; on a null list their FirstOrDefault call throws.
        /// </summary>
        public static List<PropertyInfo> PropertyInfos { get; set; } = null;

        #region Fields & Properties
        /// <summary>
        /// Object type code read from index 1 of the object's CD_BIM xdata, or set to the space,
        /// project or aggregation code by the other entry points. GetObjectIfcClass turns it into
        /// the key used for Psets and Qsets. It is 0 in manage mode.
        /// </summary>
        private int objType;
        public int ObjType
        {
            get { return objType; }
            set { objType = value; }
        }

        /// <summary>
        /// Property sets per IFC class name. Each list can join the sets of a base file and of its
        /// "__Custom" file, plus sets that LoadEntityData creates from entity data that no
        /// definition matches.
        /// </summary>
        private Dictionary<string, List<PropertySet>> psets = new Dictionary<string, List<PropertySet>>();
        public Dictionary<string, List<PropertySet>> Psets
        {
            get { return psets; }
            set { psets = value; }
        }

        /// <summary>
        /// Quantity sets per IFC class name, filled and keyed in the same way as Psets.
        /// </summary>
        private Dictionary<string, List<QuantitySet>> qsets = new Dictionary<string, List<QuantitySet>>();
        public Dictionary<string,List<QuantitySet>> Qsets
        {
            get { return qsets; }
            set { qsets = value; }
        }

        /// <summary>
        /// Translator loaded at the start of each entry point. Every message and prompt passes
        /// through TrMsg, and so do the answer letters that Run compares.
        /// </summary>
        private IDizionarioMgd diz;

        /// <summary>
        /// Entity whose sets are edited; SaveEntityData writes to it when no other id is given. It
        /// stays null in manage mode, and for a space or project without a marker entity until one
        /// is drawn.
        /// </summary>
        private IEntityIDMgd entId;

        /// <summary>
        /// Length read from index 2 of the selected object's CD_BIM xdata in Run.
        /// </summary>
        private double lung;
        public double Lung
        {
            get { return lung; }
            set { lung = value; }
        }

        /// <summary>
        /// Area and volume are both filled by IModelingUtilsMgd.GetQuantities for the selected
        /// entity in Run.
        /// </summary>
        private double area;
        public double Area
        {
            get { return area; }
            set { area = value; }
        }

        private double volume;
        public double Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        /// <summary>
        /// Set only by Run, for the CDBIMPQMAN command with no selected entity. LoadEntityData then
        /// succeeds without an entity, and after OK the definitions of every class are saved
        /// instead of entity data.
        /// </summary>
        private bool onlyManage = false;
        public bool OnlyManage
        {
            get { return onlyManage; }
            set { onlyManage = value; }
        }

        /// <summary>
        /// Value written in place of a real quantity for Q_CD_LENGTH, Q_CD_AREA and Q_CD_VOLUME in
        /// SaveEntityData, and for every "CD_" quantity that UpdateAllEntitiesData adds to an
        /// entity.
        /// </summary>
        public static double CDQ = -9999.0;

        private IEntityUtilsMgd ieu;
        /// <summary>
        /// Passed to FormPQSet.SetWindowLocation by Run and RunForSpace; the parameterless
        /// constructor leaves it at the default point.
        /// </summary>
        private System.Drawing.Point windowLocation;
        /// <summary>
        /// IFC version; an empty string makes Run and RunForSpace ask CdObjectsManager for it.
        /// LoadPQsets compares it with IFC4X3, and manage mode compares it with IFC4.
        /// </summary>
        private string ifcver = "";

        #endregion

        #region Paths
        /// <summary>
        /// Set by each entry point to the scenario folder plus "\\PropertySet" and "\\QuantitySet".
        /// LoadPQsets and SavePQset build their file paths from these, so both must be set before
        /// either method is called.
        /// </summary>
        private string pathPset = "";
        private string pathQset = "";
        #endregion

        #region Constants
        /// <summary>
        /// Written over a set name in UpdateAllEntitiesData; the rebuild pass then drops that whole
        /// block, from its header up to the next header.
        /// </summary>
        private const string ERASED = "|ERASED|";
        /// <summary>
        /// Written over a field name in UpdateAllEntitiesData when a change alters the field's
        /// type; the rebuild drops the field together with its value entries.
        /// </summary>
        private const string ERASED_FIELD = "ERASED_FIELD";
        #endregion

        #region Start

        /// <summary>
        /// Leaves the IFC version empty so that the entry point reads the current one.
        /// </summary>
        public PQ_Manager() { ifcver = ""; }
        /// <summary>
        /// A non-empty version given here is used as is by Run and RunForSpace; RunForAggregation
        /// reads the version again anyway.
        /// </summary>
        public PQ_Manager(string _ifcVersion, System.Drawing.Point _WindowLocation)
        {
            ifcver = _ifcVersion;
            windowLocation = _WindowLocation;
        }

        private IModelingUtilsMgd imu;
        /// <summary>
        /// Scenario folder passed to the last entry point; GetScenarioName derives the scenario
        /// name from it.
        /// </summary>
        private string folderScenario = "";

        /// <summary>
        /// Edits the sets of one selected object (command CDBIMPQSET) or the set definitions of all
        /// classes (CDBIMPQMAN); any other command returns before the folders are checked. The flow
        /// is: setup, selection and checks of the object's CD_BIM xdata, LoadPQsets and
        /// LoadEntityData for the object's class, the form, then saving, optional extension to
        /// other objects, and an optional restart with a new selection. specs and idsName are only
        /// passed on to the form.
        /// </summary>
        public void Run(string pathpq, string command, List<Specification> specs = null, string idsName = "")
        {
            // Without the translator no message can be shown, so the method ends silently.
            diz = IDizionarioFactoryMgd.getFactory().getDizionario("cdbimpqset.dll");
            if (diz == null)
                return;

            // The native list is read once per process. OrderBy is a stable sort, so entries with
            // equal priority keep their native index order.
            if (PropertyInfos == null)
            {
                PropertyInfos = new List<PropertyInfo>();
                int count = unmgdGetPropertyInfoSize();
                for (int i = 0; i < count; i++)
                {
                    int ty = 0;
                    StringBuilder name = new StringBuilder(256);
                    int priority = 0;
                    unmgdGetPropertyInfo(i, ref ty, name, ref priority);
                    PropertyInfos.Add(new PropertyInfo(ty, name.ToString(), priority));
                }
                PropertyInfos = PropertyInfos.OrderBy(t => t.Priority).ToList();
            }

            // Init runs before GetIFCVersion and GetObjectIfcClass, which this method calls later.
            CdObjectsManager.Init();
            if (ifcver == "")
                ifcver = CdObjectsManager.GetIFCVersion();

            folderScenario = pathpq;


            ieu = CADFactory.GetEntityUtils();
            var gu = CADFactory.GetGeneralUtils();
            imu = CADFactory.GetModelingUtils();
            entId = null;
            Point3DMgd pin = new Point3DMgd();
            int level = 0;
            // Only CDBIMPQSET asks for an entity; a positive result means one was picked and entId
            // and pin are set.
            if (command == "CDBIMPQSET")
                level = ieu.SelEntity(diz.TrMsg("\nSelezionare un oggetto 3D..."), out entId, out pin);
            else
                level = 0;
            if (level > 0)
            {
                // The CD_BIM xdata is expected to hold the app name at index 0, the object type at
                // 1 and the length at 2, so fewer than three entries means the entity cannot be
                // used here. A type of 0 means the object has not been defined yet.
                CADDatoArrayMgd xdar = new CADDatoArrayMgd();
                level = entId.GetXData(BimRegApps.CD_BIM, xdar);
                if (xdar.GetCount() < 3)
                {
                    gu.Prompt(diz.TrMsg("\nOggetto non valido!"));
                    return;
                }
                if (xdar[1].GetIntero() == 0)
                {
                    MessageBox.Show(diz.TrMsg("Oggetto 3D non definito.\nDefinire prima l'oggetto!"), "CIVIL Design");
                    return;
                }
                objType = xdar[1].GetIntero();
                lung = xdar[2].GetDouble();
                // Area and volume are passed by reference and overwritten with the entity's
                // measured quantities.
                imu.GetQuantities(entId, ref area, ref volume);
            }
            else if (level == 0 && command == "CDBIMPQMAN")
            {
                // Manage mode runs only when nothing was selected; objType 0 and OnlyManage tell
                // the later steps that there is no entity.
                ObjType = 0;
                OnlyManage = true;
            }
            else
                return;

            //Recupero PropertySet dalla cartella
            pathPset = pathpq + "\\PropertySet";
            pathQset = pathpq + "\\QuantitySet";

            // Both folders are required even when only one kind of set is used, because LoadPQsets
            // enumerates both.
            if (!Directory.Exists(pathPset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Property Set non trovata!"), "CIVIL Design");
                return;
            }
            if (!Directory.Exists(pathQset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Quantity Set non trovata!"), "CIVIL Design");
                return;
            }

            string ifcclass = CdObjectsManager.GetObjectIfcClass(objType);

            // Loads only files whose name, without "__Custom", equals the object's class. A result
            // of 0 means a JSON file could not be read, and its message has already been shown.
            level = LoadPQsets(ifcclass);
            if (level == 0)
                return;

            // Returns 0 on a read error; otherwise it returns 1 plus one for each set found on the
            // entity that no loaded definition matches.
            level = LoadEntityData(ifcclass);
            if (level == 0)
                return;
            
            // A level above 1 means LoadEntityData appended sets taken from the entity as custom
            // sets; saving the class file after OK keeps them as definitions.
            int entityDataLevel = level;

            FormPQSet frm = new FormPQSet(this, diz, command, ifcver, specs, idsName);
            frm.SetWindowLocation(windowLocation);

            if (frm.ShowDialog() == DialogResult.OK)
            {

                if (!onlyManage)
                {
                    if (entityDataLevel > 1)
                    {
                        SavePQset(CdObjectsManager.GetObjectIfcClass(objType));
                    }
                    // With no id, this rewrites entId's pset xdata from all values in the form,
                    // and also its qset xdata.
                    SaveEntityData();
                    // Offers to copy values to other objects only when the form allows several
                    // entities and the user did not ask to pick a new one.
                    if (frm.IsMultiEntity() && !frm.IsRequestSelEnt())
                    {
                        CADDatoArrayMgd ss = new CADDatoArrayMgd();
                        CADDatoArrayMgd xd = new CADDatoArrayMgd();
                        // The selection filter is built from the CD_BIM app name, so only objects
                        // that carry CD_BIM xdata are selected.
                        xd.Add(1001, BimRegApps.CD_BIM);
                        string objNameStr = "\"" + CdObjectsManager.GetObjectName(objType) + "\"";
                        string answ = "";
                        // "S" (or an empty answer) extends the values to objects of the same type,
                        // and "T" extends them to all; the answer is lower-cased and compared with
                        // the translated letters. A negative result cancels and ends the method,
                        // which also skips the restart at the end.
                        level = gu.GetString(0, diz.TrMsg("\nEstendere i dati (S)olo agli oggetti ") + objNameStr + diz.TrMsg(" o a (T)utti gli oggetti?<S, T>(S):"), out answ);
                        if (level < 0)
                            return;
                        gu.Prompt(diz.TrMsg("\nSelezionare oggetti..."));
                        level = ieu.SSGetEntity(ss, null, null, null, xd, 10000);
                        if (level > 0)
                        {
                            foreach (CADDatoArrayMgd.CADDato cd in ss)
                            {
                                IEntityIDMgd id = cd.GetEntityID();
                                CADDatoArrayMgd idxd = new CADDatoArrayMgd();
                                id.GetXData(BimRegApps.CD_BIM, idxd);
                                // Reads the object type at index 1, relying on the filter having
                                // selected only entities with CD_BIM xdata.
                                int curObjType = idxd[1].GetIntero();
                                if (answ.ToLower() == diz.TrMsg("s") || answ == "")
                                {
                                    // The source entity is skipped because it has already been
                                    // saved. SaveEntityData with an id merges only values flagged
                                    // Extend into the target's existing pset data.
                                    if (curObjType == objType && id != entId)
                                        SaveEntityData(id);
                                }
                                else if (answ.ToLower() == diz.TrMsg("t"))
                                {
                                    // With "T", objects of another type receive only the custom
                                    // sets, because onlyCustom filters the Extend values. The
                                    // class used is always the one of objType, not the target's
                                    // own class.
                                    if (curObjType == objType && id != entId)
                                        SaveEntityData(id);
                                    else
                                        SaveEntityData(id, true);
                                }
                                else
                                {
                                    // This branch runs inside the loop, so an unknown answer
                                    // prints the message once for every selected object, and
                                    // nothing is saved.
                                    gu.Prompt(diz.TrMsg("\nOpzione non valida. Comando interrotto!"));
                                }
                            }

                        }
                    }
                }
                else
                {

                    // Saves the custom files of every class named by BIM_OBJ.Type; SavePQset
                    // writes nothing for a class that has no loaded sets.
                    foreach (BIM_OBJ.Type type in Enum.GetValues(typeof(BIM_OBJ.Type)))
                    {
                        string ifcClass = CdObjectsManager.GetObjectIfcClass((int)type);
                        SavePQset(ifcClass);
                    }

                    // Space and aggregation classes are saved for every IFC version except IFC4.
                    if (ifcver != CdObjectsManager.IFC4)
                    {
                        foreach (BIM_OBJ.SpaceType type in Enum.GetValues(typeof(BIM_OBJ.SpaceType)))
                        {
                            string ifcClass = CdObjectsManager.GetObjectIfcClass((int)type);
                            SavePQset(ifcClass);
                        }

                        foreach (BIM_OBJ.AggregationType type in Enum.GetValues(typeof(BIM_OBJ.AggregationType)))
                        {
                            string ifcClass = CdObjectsManager.GetObjectIfcClass((int)type);
                            SavePQset(ifcClass);
                        }
                    }

                    // The project's sets, the same type RunForSpace treats as IfcProject.
                    SavePQset(CdObjectsManager.GetObjectIfcClass((int)BIM_OBJ.ContextType.IfcProject));

                    // Runs after all files are saved, and brings every tagged entity's stored data
                    // in line with renamed or removed sets and changed fields.
                    UpdateAllEntitiesData();
                }

                // The restart uses a new instance built with the parameterless constructor. The
                // IFC version is therefore read again, the window location is the default, and
                // specs are not passed. This method returns once the nested run ends.
                if (frm.IsRequestSelEnt())
                    new PQ_Manager().Run(pathpq, command);
            }

        }

        /// <summary>
        /// Fills Psets and Qsets from the JSON files of both folders: all classes when _ifcClass is
        /// empty, otherwise one class. Returns 1 on success, including when no file matches, and 0
        /// on the first JSON error, leaving any sets read before it in the dictionaries. Only
        /// JsonException is caught, so file access errors pass to the caller. Every file in the
        /// folder is read, whatever its extension.
        /// </summary>
        public int  LoadPQsets(string _ifcClass = "")
        {

            foreach (string path in Directory.GetFiles(pathPset))
            {
                string fileName = Path.GetFileNameWithoutExtension(path);
                // With IFC4X3 only files whose name ends in "__custom", in any letter case, are
                // read; other versions read both base and custom files.
                if (!fileName.ToLower().EndsWith("__custom") && ifcver == CdObjectsManager.IFC4X3)
                    continue;
                // The key drops the suffix only when it is written exactly "__Custom".
                // "IfcWall__Custom.pset" and "IfcWall.pset" both go to "IfcWall", and their lists
                // are concatenated in the order the files are enumerated. "IfcWall__custom" would
                // keep its suffix as part of the key.
                string psetsName = fileName.Replace("__Custom", "");
                if (_ifcClass != "" && _ifcClass != psetsName)
                    continue;
                try
                {
                    StreamReader sr = new StreamReader(path);
                    if (sr != null)
                    {
                        string json = sr.ReadToEnd();
                        sr.Close();

                        List<PropertySet> psetList = JsonConvert.DeserializeObject<List<PropertySet>>(json);
                        if (psetList != null)
                        {
                            psetList.ForEach(t =>
                            {
                                // PreEditName keeps the loaded name so that UpdateAllEntitiesData
                                // can detect a rename. An empty PropertyValue for each property
                                // gives Values the same keys as Properties; LoadEntityData and
                                // SaveEntityData rely on this when they index Properties by a key
                                // taken from Values.
                                t.PreEditName = t.Name;
                                
                                foreach (var p in t.Properties)
                                    t.Values.Add(p.Key, new PropertyValue());
                            });
                            // A key that is already present gets the extra sets appended, so base
                            // sets come before custom ones when the base file is enumerated first.
                            if (Psets.ContainsKey(psetsName))
                                Psets[psetsName].AddRange(psetList);
                            else
                                Psets.Add(psetsName, psetList);



                        }
                    }
                }
                catch (JsonException ex)
                {
                    // Stops at the first unreadable file; the caller gets 0 and ends its flow.
                    MessageBox.Show(diz.TrMsg("Errore nella lettura delle Property Set: ") + psetsName + "\n\n" + ex.Message, "CIVIL Design");
                    return 0;
                }
            }
            foreach (string path in Directory.GetFiles(pathQset))
            {
                string fileName = Path.GetFileNameWithoutExtension(path);
                if (!fileName.ToLower().EndsWith("__custom") && ifcver == CdObjectsManager.IFC4X3)
                    continue;
                string qsetsName = fileName.Replace("__Custom", "");
                if (_ifcClass != "" && _ifcClass != qsetsName)
                    continue;
                try
                {
                    StreamReader sr = new StreamReader(path);
                    if (sr != null)
                    {
                        string json = sr.ReadToEnd();
                        sr.Close();

                        List<QuantitySet> qsetList = JsonConvert.DeserializeObject<List<QuantitySet>>(json);
                        if (qsetList != null)
                        {
                            qsetList.ForEach(t =>
                            {
                                // Same preparation as for property sets: one empty QuantityValue
                                // per quantity name.
                                t.PreEditName = t.Name;
                                foreach (var q in t.Quantities)
                                    t.Values.Add(q.Key, new QuantityValue());
                            });
                            if (Qsets.ContainsKey(qsetsName))
                                Qsets[qsetsName].AddRange(qsetList);
                            else
                                Qsets.Add(qsetsName, qsetList);

                        }
                    }
                }
                catch (JsonException ex)
                {
                    MessageBox.Show(diz.TrMsg("Errore nella lettura delle Quantity Set: ") + qsetsName + "\n\n" + ex.Message, "CIVIL Design");
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Writes only the sets flagged IsCustom of one class to "&lt;class&gt;__Custom.pset" and
        /// "&lt;class&gt;__Custom.qset", replacing those files. A class with no key writes no file,
        /// and a class whose sets are all non-custom writes an empty JSON list. Any exception, for
        /// either file, shows a single message; a failure on the pset file also skips the qset
        /// file, since both writes are in the same try.
        /// </summary>
        public void SavePQset(string ifcClass)
        {
            string psetPath = "";
            string qsetPath = "";
            try
            {
                psetPath = pathPset + "\\" + ifcClass + "__Custom.pset";
                List<PropertySet> psets = null;
                if (Psets.ContainsKey(ifcClass))
                    psets = Psets[ifcClass];
                if (psets != null)
                {
                    string json = JsonConvert.SerializeObject(psets.Where(t => t.IsCustom).ToList(), Newtonsoft.Json.Formatting.Indented);
                    StreamWriter sw = new StreamWriter(psetPath);
                    sw.Write(json);
                    sw.Close();
                }

                qsetPath = pathQset + "\\" + ifcClass + "__Custom.qset";
                List<QuantitySet> qsets = null;
                if (Qsets.ContainsKey(ifcClass))
                    qsets = Qsets[ifcClass];
                if (qsets != null)
                {
                    string json = JsonConvert.SerializeObject(qsets.Where(t => t.IsCustom).ToList(), Newtonsoft.Json.Formatting.Indented);
                    StreamWriter sw = new StreamWriter(qsetPath);
                    sw.Write(json);
                    sw.Close();
                }
            }
            catch
            {
                MessageBox.Show(diz.TrMsg("Impossibile salvare il file di impostazione per l'oggetto") + ifcClass, "CIVIL Design");
            }
        }

        /// <summary>
        /// Maps the native type code of an IFC type name to the CLR type the form edits: codes 1
        /// and 5 give object, 2 gives int, 3 gives double, and 4 and 6 give string. An unknown name
        /// or code gives string. PropertyInfos must be loaded first.
        /// </summary>
        public static Type GetPropertyType(string ifcType)
        {
            Type type = typeof(string);
            var tinfo = PropertyInfos.FirstOrDefault(t => t.TypeName == ifcType);
            if (tinfo != null)
            {
                switch (tinfo.Type)
                {
                    case 1: type = typeof(object); break;
                    case 2: type = typeof(int); break;
                    case 3: type = typeof(double); break;
                    case 4: type = typeof(string); break;
                    case 5: type = typeof(object); break;
                    case 6: type = typeof(string); break;
                }
            }
            return type;
        }

        /// <summary>
        /// Returns an Italian description for the native type code of a name. Only names absent
        /// from PropertyInfos fall through to the quantity names: LENGTH, AREA, VOLUME, their CD_
        /// forms and WEIGHT give "Decimale", and COUNT gives "Intero". A listed name with a code
        /// outside 1 to 6 gives "".
        /// </summary>
        public static string GetPropertyTypeDesc(string ifcType)
        {
            var tinfo = PropertyInfos.FirstOrDefault(t => t.TypeName == ifcType);
            if (tinfo != null)
            {
                switch (tinfo.Type)
                {
                    case 1: return "Booleano (True, False)";
                    case 2: return "Intero";
                    case 3: return "Decimale";
                    case 4: return "Stringa";
                    case 5: return "Booleano (True,False, Unknown)";
                    case 6: return "Enumeratore (Stringa)";
                    default: return "";
                }
            }
            if (ifcType == "LENGTH" || ifcType == "CD_LENGTH" || ifcType == "AREA" || ifcType == "CD_AREA" || ifcType == "VOLUME" || ifcType == "CD_VOLUME" || ifcType == "WEIGHT")
                return "Decimale";
            else if (ifcType == "COUNT")
                return "Intero";
            return "";
        }

        /// <summary>
        /// Matches SaveEntityData, which writes Q_COUNT values with code 1070 and all other
        /// quantities with 1040.
        /// </summary>
        public Type GetQuantityType(string qType)
        {
            if (qType == "Q_COUNT")
                return typeof(int);
            return typeof(double);
        }
        #endregion

        #region Load & Save Xdata

        /// <summary>
        /// Writes the edited values to an entity. With no id it targets entId, replaces its whole
        /// pset xdata with every non-empty value, then writes its qset xdata. With an id it merges
        /// only values flagged Extend into that entity's existing pset data and leaves its qsets
        /// alone; onlyCustom further limits those values to custom sets. The class comes from
        /// objType, so nothing is written unless both dictionaries hold that class.
        /// </summary>
        public void SaveEntityData(IEntityIDMgd id = null, bool onlyCustom = false)
        {
            IEntityIDMgd ent = null;
            if (id == null)
                ent = entId;
            else
                ent = id;
            if (ent == null)
                return;
            string ifcType = CdObjectsManager.GetObjectIfcClass(objType);
            if (!psets.ContainsKey(ifcType))
                return;
            if (!qsets.ContainsKey(ifcType))
                return;
            List<PropertySet> psetList = psets[ifcType];
            List<QuantitySet> qsetList = qsets[ifcType];
            // The document stays locked until the matching unlock at the end; the early returns
            // above all happen before the lock.
            CADFactory.GetGeneralUtils().LockCurDoc(true);

            if (psetList != null)
            {
                CADDatoArrayMgd olddata = new CADDatoArrayMgd();
                // xdatapset is only used when an id is given; xdatapsetgenerali holds the full
                // rewrite for the main entity.
                CADDatoArrayMgd xdatapset = new CADDatoArrayMgd();
                // Each tuple holds the set name, field name, value and IFC type; these are the
                // Extend values still to be placed in the target's data.
                List<Tuple<string, string, PropertyValue, string>> addedprops = new List<Tuple<string, string, PropertyValue, string>>();
                ent.GetXData(BimRegApps.CD_BIM_PSET, olddata);
                CADDatoArrayMgd xdatapsetgenerali = new CADDatoArrayMgd();
                xdatapsetgenerali.Add(1001, BimRegApps.CD_BIM_PSET);
                foreach (var pset in psetList)
                {
                    // A set header is written once, just before the set's first non-empty value,
                    // so a set with no values leaves no block.
                    bool first = false;
                    foreach (var pv in pset.Values)
                    {

                        if (pv.Value != null)
                        {
                            if (!first && pv.Value.Value != null && pv.Value.Value.ToString() != "")
                            {
                                xdatapsetgenerali.Add(1000, "pset");
                                xdatapsetgenerali.Add(1000, pset.Name);
                                first = true;
                            }
                            // Extend values are collected even when empty, because in the merge an
                            // empty value removes the matching field from the target.
                            if (pv.Value.Extend)
                            {
                                // Properties[pv.Key] assumes that Values and Properties have the
                                // same keys, as LoadPQsets makes them.
                                var t = new Tuple<string, string, PropertyValue, string>(pset.Name, pv.Key, pv.Value, pset.Properties[pv.Key]);
                                if ((!onlyCustom) || (onlyCustom && pset.IsCustom))
                                    addedprops.Add(t);
                            }
                            if (pv.Value.Value != null && pv.Value.Value.ToString() != "")
                            {
                                // The field is stored as "name|IfcType", e.g. "Height|IfcReal",
                                // which GetPropertyNameFromXdataString splits back. The value
                                // follows with code 1000 for string and object types, 1070 for int
                                // and 1040 for double.
                                xdatapsetgenerali.Add(1000, pv.Key + "|" + pset.Properties[pv.Key]);
                                if (pv.Value.Type == typeof(string) || pv.Value.Type == typeof(object))
                                    xdatapsetgenerali.Add(1000, pv.Value.Value.ToString());
                                else if (pv.Value.Type == typeof(int))
                                    xdatapsetgenerali.Add(1070, (int)pv.Value.Value);
                                else if (pv.Value.Type == typeof(double))
                                    xdatapsetgenerali.Add(1040, (double)pv.Value.Value);
                            }
                        }
                    }
                }

                // Merges into existing pset xdata: old entries are copied from index 1, after the
                // app name, block by block. At each header, the previous block's pending Extend
                // values are flushed, and the new block's pending list is taken from addedprops.
                // The data must start with a "pset" header at index 1, since psetsToCheck is only
                // assigned there.
                if (olddata.GetCount() > 0 && id != null)
                {
                    string curPsetName = "";
                    List<Tuple<string, string, PropertyValue, string>> psetsToCheck = null;
                    xdatapset.Clear();
                    xdatapset.Add(1001, BimRegApps.CD_BIM_PSET);
                    for (int i = 1; i < olddata.GetCount(); i++)
                    {
                        if (olddata[i].Tipo == 1000 && olddata[i].GetStringa() == "pset")
                        {
                            // Flushes values of the previous block whose fields were not found in
                            // it. Non-empty ones are appended to that block, and all of them are
                            // removed from both lists so they are not placed again after the loop.
                            if (curPsetName != "" && psetsToCheck.Count > 0)
                            {
                                for (int j = 0; j < psetsToCheck.Count; j++)
                                {
                                    if (psetsToCheck[j].Item3.Value != null && psetsToCheck[j].Item3.Value.ToString() != "")
                                    {
                                        xdatapset.Add(1000, psetsToCheck[j].Item2 + "|" + psetsToCheck[j].Item4);
                                        if (psetsToCheck[j].Item3.Type == typeof(string) || psetsToCheck[j].Item3.Type == typeof(object))
                                            xdatapset.Add(1000, (string)psetsToCheck[j].Item3.Value);
                                        else if (psetsToCheck[j].Item3.Type == typeof(int))
                                            xdatapset.Add(1070, (int)psetsToCheck[j].Item3.Value);
                                        else
                                            xdatapset.Add(1040, (double)psetsToCheck[j].Item3.Value);
                                    }
                                    var t = psetsToCheck[j];
                                    psetsToCheck.RemoveAt(j--);
                                    addedprops.Remove(t);
                                }
                            }

                            xdatapset.Add(1000, "pset");
                            // Steps over the set name and onto the first field, so the checks
                            // below see a field name.
                            i++;
                            curPsetName = olddata[i].GetStringa();
                            xdatapset.Add(1000, curPsetName);
                            psetsToCheck = addedprops.Where(t => t.Item1 == curPsetName).ToList();
                            i++;
                        }
                        if (psetsToCheck.Count != 0)
                        {
                            // An old field matches a pending value either by its full "name|type"
                            // text or by the bare name, which covers entries stored without the
                            // type suffix.
                            if (olddata[i].Tipo == 1000 && psetsToCheck.FirstOrDefault(t => t.Item2 + "|" + t.Item4 == olddata[i].GetStringa() || t.Item2 == olddata[i].GetStringa()) != null)
                            {
                                PropertyValue pv = null;
                                var t = psetsToCheck.FirstOrDefault(u => u.Item2 + "|" + u.Item4 == olddata[i].GetStringa());
                                if (t == null)
                                {
                                    t = psetsToCheck.FirstOrDefault(u => u.Item2 == olddata[i].GetStringa());
                                    if (t != null)
                                        pv = t.Item3;
                                }
                                else
                                    pv = t.Item3;
                                // A non-empty value keeps the old field text and takes the old
                                // entry's group code: with an old 1070 entry, a value of 5 is
                                // written as (int)5. An empty value writes neither field nor
                                // value, so the field is removed.
                                if (pv != null && pv.Value != null && pv.Value.ToString() != "")
                                {
                                    xdatapset.Add(1000, olddata[i].GetStringa());
                                    i++;
                                    int tipo = olddata[i].Tipo;
                                    if (tipo == 1000)
                                        xdatapset.Add(1000, (string)pv.Value);
                                    else if (tipo == 1070)
                                        xdatapset.Add(1070, (int)pv.Value);
                                    else
                                        xdatapset.Add(1040, (double)pv.Value);
                                }
                                else
                                    i++;
                                // The matched field of this block, in either form, is no longer
                                // pending.
                                psetsToCheck.Remove(t);
                                addedprops.Remove(t);
                            }
                            else
                            {
                                // Fields with no pending value are copied with their original
                                // group code and value.
                                xdatapset.Add(1000, olddata[i].GetStringa());
                                i++;
                                int tipo = olddata[i].Tipo;
                                if (tipo == 1000)
                                    xdatapset.Add(1000, olddata[i].GetStringa());
                                else if (tipo == 1070)
                                    xdatapset.Add(1070, olddata[i].GetIntero());
                                else
                                    xdatapset.Add(1040, olddata[i].GetDouble());
                            }
                        }
                        else
                        {
                            // A block with no pending values is copied as it is, field by field.
                            xdatapset.Add(1000, olddata[i].GetStringa());
                            i++;
                            int tipo = olddata[i].Tipo;
                            if (tipo == 1000)
                                xdatapset.Add(1000, olddata[i].GetStringa());
                            else if (tipo == 1070)
                                xdatapset.Add(1070, olddata[i].GetIntero());
                            else
                                xdatapset.Add(1040, olddata[i].GetDouble());
                        }
                    }
                    // Props not placed above belong to the last block or to sets the entity lacks,
                    // so they are added to the end of the data under their set name. A new "pset"
                    // header is created only if no block of that name exists.
                    if (addedprops.Count > 0)
                    {
                        // Each leftover set name is looked up among the headers of the rebuilt
                        // data. A match appends that group's non-empty values and sets blockFound,
                        // so the fallback below only runs for sets the entity did not have.
                        bool blockFound = false;
                        var groups = addedprops.ToLookup(t => t.Item1);
                        for (int j = 0; j < groups.Count; j++)
                        {
                            string curkey = groups.ElementAt(j).Key;
                            for (int i = 0; i < xdatapset.GetCount(); i++)
                            {
                                if (xdatapset[i].Tipo == 1000 && xdatapset[i].GetStringa() == "pset")
                                {
                                    i++;
                                    if (xdatapset[i].GetStringa() == curkey)
                                    {
                                        blockFound = true;
                                        foreach (var t in groups.ElementAt(j).ToList())
                                        {
                                            if (t.Item3.Value != null && t.Item3.Value.ToString() != "")
                                            {
                                                xdatapset.Add(1000, t.Item2 + "|" + t.Item4);
                                                if (t.Item3.Type == typeof(string) || t.Item3.Type == typeof(object))
                                                    xdatapset.Add(1000, (string)t.Item3.Value);
                                                else if (t.Item3.Type == typeof(int))
                                                    xdatapset.Add(1070, (int)t.Item3.Value);
                                                else
                                                    xdatapset.Add(1040, (double)t.Item3.Value);
                                            }
                                        }
                                    }
                                }

                            }
                            if (!blockFound)
                            {
                                if (groups.Count == 0)
                                    continue;
                                xdatapset.Add(1000, "pset");
                                xdatapset.Add(1000, curkey);
                                foreach (var t in groups.ElementAt(j).ToList())
                                {
                                    if (t.Item3.Value != null && t.Item3.Value.ToString() != "")
                                    {
                                        xdatapset.Add(1000, t.Item2 + "|" + t.Item4);
                                        if (t.Item3.Type == typeof(string) || t.Item3.Type == typeof(object))
                                            xdatapset.Add(1000, (string)t.Item3.Value);
                                        else if (t.Item3.Type == typeof(int))
                                            xdatapset.Add(1070, (int)t.Item3.Value);
                                        else
                                            xdatapset.Add(1040, (double)t.Item3.Value);
                                    }
                                }
                            }
                            // Reset so that each set name is searched on its own.
                            blockFound = false;
                        }
                        addedprops.Clear();
                    }
                }
                else if (olddata.GetCount() == 0 && id != null)
                {
                    // The target has no pset xdata, so one block per set name is built from its
                    // Extend values, with the app name added before the first block.
                    var groups = addedprops.ToLookup(t => t.Item1);
                    for (int j = 0; j < groups.Count; j++)
                    {
                        string psname = groups.ElementAt(j).Key;
                        for (int i = 0; i < xdatapset.GetCount(); i++)
                        {
                            if (xdatapset[i].Tipo == 1000 && xdatapset[i].GetStringa() == "pset")
                            {
                                i++;
                                if (xdatapset[i].GetStringa() == psname)
                                {
                                    int start = addedprops.FindIndex(t => t.Item1 == psname);
                                    int end = addedprops.FindLastIndex(t => t.Item1 == psname);
                                    addedprops.RemoveRange(start, end - start + 1);
                                }
                            }

                        }
                    }

                    // A set name whose values are all empty still gets a header and a name here.
                    groups = addedprops.ToLookup(t => t.Item1);

                    for (int j = 0; j < groups.Count; j++)
                    {
                        if (j == 0)
                            xdatapset.Add(1001, BimRegApps.CD_BIM_PSET);
                        string curkey = groups.ElementAt(j).Key;
                        xdatapset.Add(1000, "pset");
                        xdatapset.Add(1000, curkey);
                        foreach (var t in groups.ElementAt(j).ToList())
                        {
                            if (t.Item3.Value != null && t.Item3.Value.ToString() != "")
                            {
                                xdatapset.Add(1000, t.Item2 + "|" + t.Item4);
                                if (t.Item3.Type == typeof(string) || t.Item3.Type == typeof(object))
                                    xdatapset.Add(1000, (string)t.Item3.Value);
                                else if (t.Item3.Type == typeof(int))
                                    xdatapset.Add(1070, (int)t.Item3.Value);
                                else
                                    xdatapset.Add(1040, (double)t.Item3.Value);
                            }
                        }
                    }
                }
                // Three entries or fewer means at most the app name, a header and a name with no
                // fields, e.g. one set whose values were all empty; this is reduced to the app
                // name alone.
                if (xdatapset.GetCount() <= 3)
                {
                    xdatapset = new CADDatoArrayMgd();
                    xdatapset.Add(1001, BimRegApps.CD_BIM_PSET);
                }
                // The main entity gets the full rewrite; a target id gets the merged data.
                if (id == null)
                {
                    ent.SetXData(xdatapsetgenerali);
                    printDebugXdata(xdatapsetgenerali);
                }
                else
                {
                    ent.SetXData(xdatapset);
                }
            }
            // Quantity sets are written only for the main entity, as "qset", the set name, then
            // triples of quantity name, quantity type and value.
            if (qsetList != null && id == null)
            {
                CADDatoArrayMgd xdataqset = new CADDatoArrayMgd();
                xdataqset.Add(1001, BimRegApps.CD_BIM_QSET);
                foreach (var qset in qsetList)
                {
                    bool first = false;
                    foreach (var qv in qset.Values)
                    {
                        // Only non-empty values are stored, so a set with none gets no block.
                        if (qv.Value != null && qv.Value.Value != null && qv.Value.Value.ToString() != "")
                        {
                            if (!first)
                            {
                                xdataqset.Add(1000, "qset");
                                xdataqset.Add(1000, qset.Name);
                                first = true;
                            }
                            if (qset.Quantities.ContainsKey(qv.Key))
                            {
                                string qtype = qset.Quantities[qv.Key];
                                xdataqset.Add(1000, qv.Key);
                                xdataqset.Add(1000, qtype);
                                // The three Q_CD_ types store CDQ instead of the edited value;
                                // Q_COUNT is written with code 1070 and every other type with
                                // 1040, as GetQuantityType expects.
                                if (qtype == "Q_CD_LENGTH")
                                    xdataqset.Add(1040, CDQ);
                                else if (qtype == "Q_CD_AREA")
                                    xdataqset.Add(1040, CDQ);
                                else if (qtype == "Q_CD_VOLUME")
                                    xdataqset.Add(1040, CDQ);
                                else if (qtype == "Q_COUNT")
                                    xdataqset.Add(1070, (int)qv.Value.Value);
                                else
                                    xdataqset.Add(1040, (double)qv.Value.Value);
                            }
                        }
                    }
                }
                ent.SetXData(xdataqset);
            }
            CADFactory.GetGeneralUtils().LockCurDoc(false);
        }

        /// <summary>
        /// Fills the loaded sets of one class with values from entId's xdata. Returns 0 on error;
        /// otherwise it returns 1 plus one per set found on the entity without a matching
        /// definition, e.g. sets "A" (defined), "B" and "C" give 3. In manage mode without an
        /// entity it returns 1 at once. Unknown sets are appended to the dictionary lists as custom
        /// sets, so they appear in the form and SavePQset can write them.
        /// </summary>
        public int LoadEntityData(string ifctype)
        {
            int level = 1;
            if (entId == null)
            {
                if (onlyManage)
                    return 1;
                MessageBox.Show(diz.TrMsg("Errore nella lettura dell'entità!"), "CIVIL Design");
                return 0;
            }
            if (psets.ContainsKey(ifctype))
            {
                List<PropertySet> psetList = psets[ifctype];
                CADDatoArrayMgd xdatapset = new CADDatoArrayMgd();
                entId.GetXData(BimRegApps.CD_BIM_PSET, xdatapset);
                if (xdatapset.GetCount() > 0)
                {
                    PropertySet curPset = null;
                    PropertySet newCurPset = null;
                    // The walk starts at index 1, after the app name. Each "pset" header switches
                    // either to a defined set (curPset) or to a new custom set (newCurPset).
                    for (int j = 1; j < xdatapset.GetCount(); j++)
                    {
                        if (xdatapset[j].Tipo == 1000 && xdatapset[j].GetStringa() == "pset")
                        {
                            // The previous new set is added before the name lookup, so a later
                            // block with the same name finds it as a defined set instead of
                            // creating a second one.
                            if (newCurPset != null)
                            {
                                psetList.Add(newCurPset);
                            }
                            j++;
                            string psetname = xdatapset[j].GetStringa();
                            curPset = psetList.FirstOrDefault(t => t.Name == psetname);
                            if (curPset == null)
                            {
                                newCurPset = new PropertySet();
                                newCurPset.Name = psetname;
                                newCurPset.PreEditName = psetname;
                                newCurPset.IsCustom = true;
                                level++;
                            }
                            else
                            {
                                newCurPset = null;
                            }
                        }
                        else if (curPset != null)
                        {
                            string propType = null;
                            // The stored field is either "name|type" or the bare name; only the
                            // name is used to find the value slot.
                            var propName = GetPropertyNameFromXdataString(xdatapset[j].GetStringa(), out propType);
                            if (propName == null)
                            {
                                MessageBox.Show(diz.TrMsg("Errore nella lettura delle proprietà dell'entità!"), "CIVIL Design");
                                return 0;
                            }
                            // Fields no longer defined in the set are skipped with their value.
                            if (curPset.Values.ContainsKey(propName))
                            {
                                j++;
                                int gc = xdatapset[j].Tipo;
                                if (gc == 1000)
                                {
                                    // The group code of the stored value sets the value's type.
                                    // String values of IfcBoolean or IfcLogical fields are typed
                                    // as object, which is how the boolean kinds are kept.
                                    curPset.Values[propName].Type = typeof(string);
                                    curPset.Values[propName].Value = xdatapset[j].GetStringa();
                                    if (curPset.Properties[propName] == "IfcBoolean" || curPset.Properties[propName] == "IfcLogical")
                                        curPset.Values[propName].Type = typeof(object);
                                }
                                else if (gc == 1070)
                                {
                                    curPset.Values[propName].Type = typeof(int);
                                    curPset.Values[propName].Value = xdatapset[j].GetIntero();
                                }
                                else if (gc == 1040)
                                {
                                    curPset.Values[propName].Type = typeof(double);
                                    curPset.Values[propName].Value = xdatapset[j].GetDouble();
                                }
                            }
                            else
                                j++;
                        }
                        else if (newCurPset != null)
                        {
                            // For an unknown set the IFC type is inferred from the stored value,
                            // not from the suffix. "True" or "False" gives IfcBoolean, "Unknown"
                            // gives IfcLogical, other strings give IfcText, 1070 gives IfcInteger
                            // and 1040 gives IfcReal. A field name repeated in the same block
                            // keeps its first type and value.
                            string propType = null;
                            var propName = GetPropertyNameFromXdataString(xdatapset[j].GetStringa(), out propType);
                            j++;
                            int type = xdatapset[j].Tipo;
                            if (type == 1000)
                            {
                                string value = xdatapset[j].GetStringa();
                                //Se valore di tipo booleano
                                if (value == "True" || value == "False")
                                {
                                    if (!newCurPset.Properties.ContainsKey(propName))
                                        newCurPset.Properties.Add(propName, "IfcBoolean");
                                    PropertyValue pv = new PropertyValue();
                                    pv.Type = typeof(object);
                                    pv.Value = value;
                                    if (!newCurPset.Values.ContainsKey(propName))
                                        newCurPset.Values.Add(propName, pv);
                                }
                                else if (value == "Unknown")
                                {
                                    if (!newCurPset.Properties.ContainsKey(propName))
                                        newCurPset.Properties.Add(propName, "IfcLogical");
                                    PropertyValue pv = new PropertyValue();
                                    pv.Type = typeof(object);
                                    pv.Value = value;
                                    if (!newCurPset.Values.ContainsKey(propName))
                                        newCurPset.Values.Add(propName, pv);
                                }
                                else
                                {
                                    if (!newCurPset.Properties.ContainsKey(propName))
                                        newCurPset.Properties.Add(propName, "IfcText");
                                    PropertyValue pv = new PropertyValue();
                                    pv.Type = typeof(string);
                                    pv.Value = value;
                                    if (!newCurPset.Values.ContainsKey(propName))
                                        newCurPset.Values.Add(propName, pv);
                                }
                            }
                            else if (type == 1070)
                            {
                                int value = xdatapset[j].GetIntero();
                                if (!newCurPset.Properties.ContainsKey(propName))
                                    newCurPset.Properties.Add(propName, "IfcInteger");
                                PropertyValue pv = new PropertyValue();
                                pv.Type = typeof(int);
                                pv.Value = value;
                                if (!newCurPset.Values.ContainsKey(propName))
                                    newCurPset.Values.Add(propName, pv);
                            }
                            else if (type == 1040)
                            {
                                double value = xdatapset[j].GetDouble();
                                if (!newCurPset.Properties.ContainsKey(propName))
                                    newCurPset.Properties.Add(propName, "IfcReal");
                                PropertyValue pv = new PropertyValue();
                                pv.Type = typeof(double);
                                pv.Value = value;
                                if (!newCurPset.Values.ContainsKey(propName))
                                    newCurPset.Values.Add(propName, pv);
                            }

                        }
                    }
                    // The last new set has no following header to add it, so it is added here.
                    if (newCurPset != null)
                    {
                        psetList.Add(newCurPset);
                    }
                }
            }
            if (qsets.ContainsKey(ifctype))
            {
                List<QuantitySet> qsetList = qsets[ifctype];
                CADDatoArrayMgd xdataqset = new CADDatoArrayMgd();
                entId.GetXData(BimRegApps.CD_BIM_QSET, xdataqset);
                if (xdataqset.GetCount() > 0)
                {
                    QuantitySet curQset = null;
                    QuantitySet newCurQset = null;
                    // Quantity xdata uses triples of name, quantity type and value. For a defined
                    // set the type entry is skipped, and the value is read according to its group
                    // code.
                    for (int j = 1; j < xdataqset.GetCount(); j++)
                    {
                        if (xdataqset[j].Tipo == 1000 && xdataqset[j].GetStringa() == "qset")
                        {
                            if (newCurQset != null)
                            {
                                qsetList.Add(newCurQset);
                            }
                            j++;
                            string qsetname = xdataqset[j].GetStringa();
                            curQset = qsetList.FirstOrDefault(t => t.Name == qsetname);
                            if (curQset == null)
                            {
                                newCurQset = new QuantitySet();
                                newCurQset.Name = qsetname;
                                newCurQset.PreEditName = qsetname;
                                newCurQset.IsCustom = true;
                                level++;
                            }
                            else
                            {
                                newCurQset = null;
                            }
                        }
                        else if (curQset != null)
                        {
                            // A null name is treated as a damaged entry and ends loading with 0.
                            string whichq = xdataqset[j].GetStringa();
                            if (whichq == null)
                            {
                                MessageBox.Show(diz.TrMsg("Errore nella lettura delle quantità dell'entità!"), "CIVIL Design");
                                return 0;
                            }
                            if (curQset.Values.ContainsKey(whichq))
                            {
                                j++; //Salta il tipo PropertyName
                                j++;
                                int type = xdataqset[j].Tipo;
                                if (type == 1040)
                                    curQset.Values[whichq].Value = xdataqset[j].GetDouble();
                                else if (type == 1070)
                                    curQset.Values[whichq].Value = xdataqset[j].GetIntero();
                            }
                            else
                            {
                                j++;
                                j++;
                            }
                        }
                        else if (newCurQset != null)
                        {
                            // For an unknown set, the quantity type is taken from the stored type
                            // string and the value is read with GetDouble.
                            string whichq = xdataqset[j].GetStringa();
                            j++; //Salta il tipo PropertyName
                            string qtype = xdataqset[j].GetStringa();
                            j++;
                            double value = xdataqset[j].GetDouble();
                            if (!newCurQset.Quantities.ContainsKey(whichq))
                                newCurQset.Quantities.Add(whichq, qtype);
                            QuantityValue qv = new QuantityValue();
                            qv.Value = value;
                            if (!newCurQset.Values.ContainsKey(whichq))
                                newCurQset.Values.Add(whichq, qv);
                        }
                    }
                    if (newCurQset != null)
                    {
                        qsetList.Add(newCurQset);
                    }
                }
            }
            return level;
        }

        /// <summary>
        /// After manage-mode saving, visits every entity with CD_BIM xdata and a non-zero object
        /// type and reconciles its stored sets with the edited definitions of its class. For each
        /// kind of set: renames go first, then blocks whose name no longer exists are marked
        /// ERASED, then field changes of custom sets are applied, and finally a rebuild drops the
        /// marked blocks and fields. An entity is written only when its edit count is above zero.
        /// The order matters: after renaming, the deletion check finds renamed blocks under their
        /// new names, and field changes are matched against the new block name.
        /// </summary>
        public void UpdateAllEntitiesData()
        {
            CADDatoArrayMgd xd = new CADDatoArrayMgd();
            xd.Add(1001, BimRegApps.CD_BIM);
            CADDatoArrayMgd ss = new CADDatoArrayMgd();
            //tutti le entità CIVIL con dati relativi a property o quantity set
            ieu.SSGetEntity(ss, "_X", null, null, xd, 10000);
            foreach (CADDatoArrayMgd.CADDato cd in ss)
            {
                var id = cd.GetEntityID();
                CADDatoArrayMgd cdxd = new CADDatoArrayMgd();
                id.GetXData(BimRegApps.CD_BIM, cdxd);
                int objtype = cdxd[1].GetIntero();
                if (objtype != 0) //se l'oggetto ha dei dati in *CD_BIM dell'oggetto devono aggiornarsi
                {
                    var ifcClass = CdObjectsManager.GetObjectIfcClass(objtype);
                    if (psets.ContainsKey(ifcClass))
                    {
                        //aggiorno il X-Data *CD_BIM_PSET
                        int numEdits = 0;
                        CADDatoArrayMgd xdpset = new CADDatoArrayMgd();
                        id.GetXData(BimRegApps.CD_BIM_PSET, xdpset);

                        // Only custom sets are checked for renames and field changes; the deletion
                        // check below uses all sets of the class.
                        var psetslist = psets[ifcClass].Where(t => t.IsCustom).ToList(); //Property set salvati
                        foreach (var pset in psetslist)
                        {
                            if (pset.PreEditName!="" && pset.Name != pset.PreEditName) //se il nome del pset è cambiato lo aggiorno
                            {
                                // Each header's name is compared with the old name and replaced in
                                // place by the new one.
                                for (int i = 1; i < xdpset.GetCount(); i++)
                                {
                                    if (xdpset[i].Tipo == 1000 && xdpset[i].GetStringa() == "pset")
                                    {
                                        i++;
                                        if (xdpset[i].GetStringa() == pset.PreEditName)
                                        {
                                            xdpset[i].Set(pset.Name);
                                            numEdits++;
                                        }
                                    }
                                }
                            }
                        }
                        // Any block whose name matches no set of the class, custom or not, is
                        // marked for removal.
                        for (int i = 1; i < xdpset.GetCount(); i++)
                        {
                            if (xdpset[i].Tipo == 1000 && xdpset[i].GetStringa() == "pset")
                            {
                                i++;
                                string nome = xdpset[i].GetStringa();
                                if (psets[ifcClass].FirstOrDefault(t => t.Name == nome) == null) //se non esiste lo pset cancellato
                                {
                                    xdpset[i].Set(ERASED); //lo segno come da eliminare
                                    numEdits++;
                                }
                            }
                        }

                        foreach (var pset in psetslist)
                        {
                            // After the "pset"/name header is skipped, the scan advances two
                            // entries per field, landing on field names only. Changes are matched
                            // by exact field text, so it must include the "|IfcType" suffix when
                            // the stored data uses it, and only in the blocks of this set.
                            if (pset.Changes.Count > 0)
                            {
                                string blocco = "";
                                for (int i = 1; i < xdpset.GetCount(); i++)
                                {
                                    if (xdpset[i].Tipo == 1000 && xdpset[i].GetStringa() == "pset")
                                    {
                                        i++;
                                        blocco = xdpset[i].GetStringa();
                                        continue;
                                    }
                                    string campo = xdpset[i].GetStringa();
                                    var chset = pset.Changes.FirstOrDefault(t => t.OriginalField == campo && blocco == pset.Name);
                                    if (chset != null)
                                    {
                                        if (chset.ModifiedField != null)
                                        {
                                            xdpset[i].Set(chset.ModifiedField);
                                            numEdits++;
                                        }
                                        // A type change marks the field for removal even when it
                                        // was also renamed, because this Set runs after the
                                        // rename.
                                        if (chset.OriginalType != chset.ModifiedType)
                                        {
                                            xdpset[i].Set(ERASED_FIELD);
                                            numEdits++;
                                        }
                                    }
                                    i++;
                                }
                            }
                        }
                        CADDatoArrayMgd newxdata = new CADDatoArrayMgd();
                        bool delpset = false;
                        // Copies from index 0, so the app name (code 1001) is kept as a string. A
                        // header followed by ERASED turns on delpset until the next header. An
                        // ERASED_FIELD entry and the value after it are skipped. Other entries
                        // keep their group code: 1000 and 1001 as strings, 1070 as int, and the
                        // rest as double.
                        for (int j = 0; j < xdpset.GetCount(); j++)
                        {
                            if (xdpset[j].Tipo == 1000 && xdpset[j].GetStringa() == "pset")
                            {
                                if (xdpset[j + 1].GetStringa() == ERASED)
                                    delpset = true;
                                else
                                    delpset = false;
                            }
                            if (!delpset)
                            {
                                int t = xdpset[j].Tipo;
                                if (t == 1000 && xdpset[j].GetStringa() == ERASED_FIELD)
                                {
                                    j++;
                                    continue;
                                }
                                else if (t == 1000 || t == 1001)
                                    newxdata.Add(xdpset[j].Tipo, xdpset[j].GetStringa());
                                else if (t == 1070)
                                    newxdata.Add(xdpset[j].Tipo, xdpset[j].GetIntero());
                                else
                                    newxdata.Add(xdpset[j].Tipo, xdpset[j].GetDouble());

                            }
                        }
                        // Written only when something changed, so an entity with no renamed,
                        // removed or changed items keeps its data untouched.
                        if (newxdata.GetCount() > 0 && numEdits > 0)
                        {
                            id.SetXData(newxdata);
                        }

                    }
                    // Quantity data is reconciled with the same steps, using a stride of three
                    // entries per quantity.
                    if (qsets.ContainsKey(ifcClass))
                    {
                        //aggiorno il X-Data *CD_BIM_QSET
                        int numEdits = 0;
                        CADDatoArrayMgd xdqset = new CADDatoArrayMgd();
                        id.GetXData(BimRegApps.CD_BIM_QSET, xdqset);
                        var qsetslist = qsets[ifcClass].Where(t => t.IsCustom).ToList();
                        // An entity with no qset xdata gets one block for each custom set that has
                        // a quantity whose type contains "CD_". Only those quantities are listed,
                        // with CDQ as the value, and the data is written at once without counting
                        // edits.
                        if (xdqset.GetCount() == 0)
                        {
                            var computedQsetList = qsetslist.Where(t => t.Quantities.Count(u => u.Value.Contains("CD_"))>0).ToList();
                            if (computedQsetList.Count > 0)
                            {
                                xdqset.Add(1001, BimRegApps.CD_BIM_QSET);
                                foreach(var nqset in computedQsetList)
                                {
                                    xdqset.Add(1000, "qset");
                                    xdqset.Add(1000, nqset.Name);
                                    foreach (var nq in nqset.Quantities)
                                    {
                                        if (nq.Value.Contains("CD_"))
                                        {
                                            xdqset.Add(1000, nq.Key);
                                            xdqset.Add(1000, nq.Value);
                                            xdqset.Add(1040, CDQ);
                                        }
                                    }
                                }
                                id.SetXData(xdqset);
                            }
                        }
                        else
                        {
                            foreach(var nqset in qsetslist)
                            {
                                bool found = false;
                                for (int pos = 1; pos < xdqset.GetCount(); pos++)
                                {
                                    // pos + 1 is read after a "qset" match. A name entry is
                                    // expected to always follow. A renamed set is found under its
                                    // old name, which the rename pass below then changes.
                                    if (xdqset[pos].Tipo == 1000 && xdqset[pos].GetStringa() == "qset" && (xdqset[pos+1].GetStringa() == nqset.Name || xdqset[pos+1].GetStringa() == nqset.PreEditName))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                // A missing custom set is appended with only its "CD_" quantities.
                                // numEdits grows once per quantity, so a set without any adds just
                                // a header and a name, and on its own does not cause a write.
                                if (!found)
                                {
                                    xdqset.Add(1000, "qset");
                                    xdqset.Add(1000, nqset.Name);
                                    foreach (var nq in nqset.Quantities)
                                    {
                                        if (nq.Value.Contains("CD_"))
                                        {
                                            xdqset.Add(1000, nq.Key);
                                            xdqset.Add(1000, nq.Value);
                                            xdqset.Add(1040, CDQ);
                                            numEdits++;
                                        }
                                    }
                                }
                            }

                            foreach (var qset in qsetslist)
                            {
                                if (qset.PreEditName != "" && qset.Name != qset.PreEditName) //se il nome del qset è cambiato lo aggiorno
                                {
                                    for (int pos = 0; pos < xdqset.GetCount(); pos++)
                                    {
                                        if (xdqset[pos].Tipo == 1000 && xdqset[pos].GetStringa() == "qset")
                                        {
                                            pos++;
                                            if (xdqset[pos].GetStringa() == qset.PreEditName)
                                            {
                                                xdqset[pos].Set(qset.Name);
                                                numEdits++;
                                            }

                                        }
                                    }
                                }
                            }
                            // Runs after the renames, so only blocks whose name matches no set of
                            // the class are marked.
                            for (int pos = 0; pos < xdqset.GetCount(); pos++)
                            {
                                if (xdqset[pos].Tipo == 1000 && xdqset[pos].GetStringa() == "qset")
                                {
                                    pos++;
                                    string nome = xdqset[pos].GetStringa();
                                    if (qsets[ifcClass].FirstOrDefault(t => t.Name == nome) == null)
                                    {
                                        xdqset[pos].Set(ERASED);
                                        numEdits++;
                                    }
                                }
                            }

                            foreach (var qset in qsetslist)
                            {
                                if (qset.Changes.Count > 0)
                                {
                                    string blocco = "";
                                    for (int pos = 1; pos < xdqset.GetCount(); pos++)
                                    {
                                        if (xdqset[pos].Tipo == 1000 && xdqset[pos].GetStringa() == "qset")
                                        {
                                            pos++;
                                            blocco = xdqset[pos].GetStringa();
                                            continue;
                                        }
                                        string campo = xdqset[pos].GetStringa();
                                        var chset = qset.Changes.FirstOrDefault(t => t.OriginalField == campo && blocco == qset.Name);
                                        if (chset != null)
                                        {
                                            if (chset.ModifiedField != null)
                                            {
                                                xdqset[pos].Set(chset.ModifiedField);
                                                numEdits++;
                                            }
                                            if (chset.OriginalType != chset.ModifiedType)
                                            {
                                                xdqset[pos].Set(ERASED_FIELD);
                                                numEdits++;
                                            }
                                        }
                                        // Steps over the type and value entries: with a field at
                                        // position 3, the two increments and the loop step land on
                                        // the next field at 6.
                                        pos++;
                                        pos++;
                                    }
                                }
                            }
                            CADDatoArrayMgd newxdqset = new CADDatoArrayMgd();
                            bool delqset = false;
                            for (int j = 0; j < xdqset.GetCount(); j++)
                            {
                                if (xdqset[j].Tipo == 1000 && xdqset[j].GetStringa() == "qset")
                                {
                                    if (xdqset[j + 1].GetStringa() == ERASED)
                                        delqset = true;
                                    else
                                        delqset = false;
                                }
                                if (!delqset)
                                {
                                    int t = xdqset[j].Tipo;
                                    // A removed quantity drops its name, type and value entries.
                                    if (t == 1000 && xdqset[j].GetStringa() == ERASED_FIELD)
                                    {
                                        j++;
                                        j++;
                                        continue;
                                    }
                                    else if (t == 1000 || t == 1001)
                                        newxdqset.Add(xdqset[j].Tipo, xdqset[j].GetStringa());
                                    else if (t == 1070)
                                        newxdqset.Add(xdqset[j].Tipo, xdqset[j].GetIntero());
                                    else
                                        newxdqset.Add(xdqset[j].Tipo, xdqset[j].GetDouble());

                                }
                            }
                            if (newxdqset.GetCount() > 0 && numEdits > 0)
                            {
                                id.SetXData(newxdqset);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the last segment of the scenario folder, or "Default" when the path has no
        /// backslash or ends with "CDBIM"; e.g. "root\\Road" gives "Road". A trailing backslash
        /// gives an empty name.
        /// </summary>
        public string GetScenarioName()
        {
            int ind = folderScenario.LastIndexOf("\\");
            if (ind == -1)
                return "Default";
            if (!folderScenario.EndsWith("CDBIM"))
                return folderScenario.Substring(ind + 1);
            return "Default";
        }

        #region Funzioni
        private void printDebugXdata(CADDatoArrayMgd xd)
        {
        }

        /// <summary>
        /// Splits a stored field at "|". "Height|IfcReal" gives "Height" with type "IfcReal",
        /// "Height" gives "Height" with a null type, and null gives null, which LoadEntityData
        /// treats as a read error. Any text after a second "|" is ignored.
        /// </summary>
        private string GetPropertyNameFromXdataString(string xdataString, out string ifcPropertyType)
        {
            ifcPropertyType = null;
            if (xdataString == null)
                return null;
            if (xdataString.Contains("|"))
            {
                string[] words = xdataString.Split(new[] { "|" }, StringSplitOptions.None);
                ifcPropertyType = words[1];
                return words[0];
            }
            else
                return xdataString;
        }

        #endregion

        #region Gestione PSet & QSet di spazi & aggregazioni
        /// <summary>
        /// Edits the sets of a space, or of the project when spaceType is the IfcProject code; the
        /// values live on a marker entity found by type and key. Setup matches Run, and the set
        /// definitions use the space type as objType. The marker entity is drawn only after the
        /// form returns OK, so cancelling adds nothing to the drawing.
        /// </summary>
        public void RunForSpace(string pathpq, int spaceType, string facility, string facilityPart, string nomeInternoTrac)
        {
            diz = IDizionarioFactoryMgd.getFactory().getDizionario("cdbimpqset.dll");
            if (diz == null)
                return;

            if (PropertyInfos == null)
            {
                PropertyInfos = new List<PropertyInfo>();
                int count = unmgdGetPropertyInfoSize();
                for (int i = 0; i < count; i++)
                {
                    int ty = 0;
                    StringBuilder name = new StringBuilder(256);
                    int priority = 0;
                    unmgdGetPropertyInfo(i, ref ty, name, ref priority);
                    PropertyInfos.Add(new PropertyInfo(ty, name.ToString(), priority));
                }
                PropertyInfos = PropertyInfos.OrderBy(t => t.Priority).ToList();
            }

            CdObjectsManager.Init();
            if (ifcver == "")
                ifcver = CdObjectsManager.GetIFCVersion();

            folderScenario = pathpq;

            //Recupero PropertySet dalla cartella
            pathPset = pathpq + "\\PropertySet";
            pathQset = pathpq + "\\QuantitySet";

            if (!Directory.Exists(pathPset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Property Set non trovata!"), "CIVIL Design");
                return;
            }
            if (!Directory.Exists(pathQset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Quantity Set non trovata!"), "CIVIL Design");
                return;
            }

            objType = spaceType;
            string spacePsetKey = "";
            IEntityIDMgd curEntId = null;
            string ifcClass = "";

            // The project key is the enum name "IfcProject". Other types build the key from their
            // names, and an unknown type gives an empty key, which is rejected below.
            if (spaceType != (int)BIM_OBJ.ContextType.IfcProject)
            {
                spacePsetKey = GetPQsetSpaceKey(spaceType, facility, facilityPart, nomeInternoTrac);
            }
            else
                spacePsetKey = BIM_OBJ.ContextType.IfcProject.ToString();

            if (spacePsetKey == "")
            {
                MessageBox.Show(diz.TrMsg("Impossibile recuperare l'oggetto!"), "CIVIL Design");
                return;
            }

            // Looks for an existing marker before loading definitions; null means the space has
            // none yet.
            curEntId = GetPQSetSpacesEnt(spaceType, spacePsetKey);

            ifcClass = CdObjectsManager.GetObjectIfcClass(objType);
            // On a JSON error, LoadPQsets has already shown its own message; this one follows it.
            int res = LoadPQsets(ifcClass);

            if (res == 0)
            {
                MessageBox.Show(diz.TrMsg("Impossibile caricare le proprietà dell'oggetto!"), "CIVIL Design");               
                return;
            }

            // Values are loaded only from an existing marker; otherwise the form shows the
            // definitions' empty values.
            if (curEntId != null)
            {
                entId = curEntId;
                LoadEntityData(ifcClass);
            }

            string comm = "CDBIMSPACES";
            // Type 1008, whose key is the IfcSpaceMaster name, opens the form with the same
            // command as the project.
            if (spaceType == 1008 || spaceType == (int)BIM_OBJ.ContextType.IfcProject)
                comm = "CDBIMSET";


            FormPQSet frm = new FormPQSet(this, diz, comm, ifcver);
            frm.SetWindowLocation(windowLocation);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // entId is set again because a new marker may just have been drawn; SaveEntityData
                // then writes the sets to it.
                if (curEntId == null)
                    curEntId = DrawPQSetSpaceEnt(spaceType, spacePsetKey);
                entId = curEntId;
                SaveEntityData();
            }
        }

        /// <summary>
        /// Moves a space's marker to a new key after a rename. The old key is rebuilt by putting
        /// the old name into the part that GetPQsetSpaceKey uses. For 1001 or 1003 the old name is
        /// the facility part, e.g. nit "T1" and oldName "P1" give "T1|P1"; for 1004 or 1006 it is
        /// the facility. For other types both parts are empty. Nothing happens if no marker has the
        /// old key.
        /// </summary>
        public void EditForSpaceChange(int spaceType, string oldName, string facility, string facilityPart, string nomeInternoTrac)
        {
            string oldFacility = "";
            string oldFacilityPart = "";
            if (spaceType == 1001 || spaceType == 1003)
            {
                oldFacility = facility;
                oldFacilityPart = oldName;

            }
            else if (spaceType == 1004 || spaceType == 1006)
                oldFacility = oldName;

            string oldKey = GetPQsetSpaceKey(spaceType, oldFacility, oldFacilityPart, nomeInternoTrac);
            var entGet = GetPQSetSpacesEnt(spaceType, oldKey);
            if (entGet!=null)
            {
                string newKey = GetPQsetSpaceKey(spaceType, facility, facilityPart, nomeInternoTrac);
                EditPQsetSpaceEnt(entGet, spaceType, newKey);
            }
        }


        /// <summary>
        /// Erases the marker of one space, since EditPQsetSpaceEnt erases when no key is given; a
        /// missing marker is ignored.
        /// </summary>
        public void RemovePQsetSpace(int spaceType, string facility, string facilityPart, string nomeInternoTrac)
        {
            string key = GetPQsetSpaceKey(spaceType, facility, facilityPart, nomeInternoTrac);
            var entGet = GetPQSetSpacesEnt(spaceType, key);
            EditPQsetSpaceEnt(entGet, spaceType);
        }

        /// <summary>
        /// Builds the marker key from the names the type depends on. 1000 and 1002 use nit and
        /// facility ("T1|F1"), 1001 and 1003 use nit and facility part, 1004 and 1006 use facility
        /// alone, 1005 and 1007 use facility and part, and 1008 uses the IfcSpaceMaster enum name.
        /// Other types give "".
        /// </summary>
        public string GetPQsetSpaceKey(int spacetype, string fac, string fac_part, string nit)
        {
            string key = "";
            if (spacetype == 1000 || spacetype == 1002)
                key = nit + "|" + fac;
            else if (spacetype == 1001 || spacetype == 1003)
                key = nit + "|" + fac_part;
            else if (spacetype == 1004 || spacetype == 1006)
                key = fac;
            else if (spacetype == 1005 || spacetype == 1007)
                key = fac + "|" + fac_part;
            else if (spacetype == 1008)
                key = BIM_OBJ.SpaceType.IfcSpaceMaster.ToString();
            return key;
        }

        /// <summary>
        /// Erases markers of types 1001 and 1003 whose key is not in usedkeys; markers of other
        /// types stay. A null or empty list erases nothing.
        /// </summary>
        public void RemoveUnusedPQsetSpaceEnts(List<string> usedkeys)
        {
            if (usedkeys == null || usedkeys.Count == 0)
                return;
            CADFactory.GetGeneralUtils().LockCurDoc(true);
            var ieu = CADFactory.GetEntityUtils();
            CADDatoArrayMgd xdar = new CADDatoArrayMgd();
            // Same filter as GetPQSetSpacesEnt uses to find markers.
            xdar.Add(1001, BimRegApps.CD_BIM_PQSET_SPACES);
            xdar.Add(5020, "LINE");
            xdar.Add(8, "CD-RISERVATO");


            CADDatoArrayMgd ss = new CADDatoArrayMgd();
            ieu.SSGetEntity(ss, "_X", null, null, xdar, 10000);

            foreach (CADDatoArrayMgd.CADDato cd in ss)
            {
                var id = cd.GetEntityID();
                CADDatoArrayMgd xd = new CADDatoArrayMgd();
                id.GetXData(BimRegApps.CD_BIM_PQSET_SPACES, xd);
                if (xd.GetCount() > 0)
                {
                    if (xd[1].GetIntero() == 1001 || xd[1].GetIntero() == 1003)
                    {
                        // The key at index 2 must match a used key exactly.
                        if (usedkeys.FirstOrDefault(t => t == xd[2].GetStringa()) == null)
                        {
                            ieu.EraseEntity(id);
                        }
                    }
                }
            }
            CADFactory.GetGeneralUtils().LockCurDoc(false);
        }
        /// <summary>
        /// Returns the first marker whose xdata holds this type at index 1 and this key at index 2,
        /// or null if there is none.
        /// </summary>
        private IEntityIDMgd GetPQSetSpacesEnt(int spaceType, string key)
        {
            var ieu = CADFactory.GetEntityUtils();
            CADDatoArrayMgd xdar = new CADDatoArrayMgd();
            xdar.Add(1001, BimRegApps.CD_BIM_PQSET_SPACES);
            xdar.Add(5020, "LINE");
            xdar.Add(8, "CD-RISERVATO");

            CADDatoArrayMgd ss = new CADDatoArrayMgd();
            ieu.SSGetEntity(ss, "_X", null, null, xdar, 10000);

            foreach (CADDatoArrayMgd.CADDato cd in ss)
            {
                var id = cd.GetEntityID();
                CADDatoArrayMgd xd = new CADDatoArrayMgd();
                id.GetXData(BimRegApps.CD_BIM_PQSET_SPACES, xd);
                if (xd.GetCount() > 0 && xd[1].GetIntero() == spaceType && xd[2].GetStringa() == key)
                {
                    return id;
                }
            }
            return null;

        }

        /// <summary>
        /// Makes sure the layer "CD-RISERVATO" exists, draws a short entity from (-10,-10,0) to
        /// (-10,-10,-1) on it, and tags it with the app name, the type (1070) and the key (1000).
        /// This is the layout GetPQSetSpacesEnt reads.
        /// </summary>
        private IEntityIDMgd DrawPQSetSpaceEnt(int spaceType, string key)
        {
            IEntityIDMgd id = null;
            CADFactory.GetGeneralUtils().LockCurDoc(true);
            var itu = CADFactory.GetTableUtils();
            ILayerIDMgd layId = null;
            CADDatoArrayMgd dar = new CADDatoArrayMgd();
            // The settings in dar are applied only when AddLayer returns a layer id.
            dar.Add(10209, 1);
            dar.Add(10208, 1);
            itu.AddLayer(out layId, "CD-RISERVATO");
            if (layId != null)
                layId.SetDato(dar);

            var ieu = CADFactory.GetEntityUtils();
            CADDatoArrayMgd dar2 = new CADDatoArrayMgd();
            dar2.Add(10, new Point3DMgd(-10, -10, 0));
            dar2.Add(11, new Point3DMgd(-10, -10, -1));
            dar2.Add(8, "CD-RISERVATO");
            ieu.DrawEntity(out id, 10020, dar2, null);

            CADDatoArrayMgd xd = new CADDatoArrayMgd();
            xd.Add(1001, BimRegApps.CD_BIM_PQSET_SPACES);
            xd.Add(1070, spaceType);
            xd.Add(1000, key);

            id.SetXData(xd);


            CADFactory.GetGeneralUtils().LockCurDoc(false);

            return id;
        }

        /// <summary>
        /// With a null or empty key, erases the marker. Otherwise it overwrites the type at index 1
        /// and the key at index 2 in place and writes the data back. A marker without this xdata is
        /// left as it is.
        /// </summary>
        private void EditPQsetSpaceEnt(IEntityIDMgd id, int spaceType, string key = null)
        {
            if (id == null)
                return;
            CADFactory.GetGeneralUtils().LockCurDoc(true);
            if (key == null || key == "")
            {
                CADFactory.GetEntityUtils().EraseEntity(id);
            }
            else
            {
                CADDatoArrayMgd xd = new CADDatoArrayMgd();
                id.GetXData(BimRegApps.CD_BIM_PQSET_SPACES, xd);
                if (xd.GetCount() > 0)
                {
                    xd[1].Set(spaceType);
                    xd[2].Set(key);
                    id.SetXData(xd);
                }
            }
            CADFactory.GetGeneralUtils().LockCurDoc(false);
        }
        #endregion



        #region Gestione PSet & QSet di progetto
        /// <summary>
        /// The project is handled as a space with the IfcProject type and empty names, so its key
        /// is "IfcProject".
        /// </summary>
        public void RunForProject(string pathpq)
        {
            this.RunForSpace(pathpq, (int)BIM_OBJ.ContextType.IfcProject, "", "", "");
        }
        #endregion

        #region Gestione PSet & QSet di gruppi
        /// <summary>
        /// Edits the sets of an aggregation: CdAssembly instances use the element assembly class,
        /// and any other aggregation uses the group class. The IFC version is always read again
        /// here, and the form gets no window location. The aggregation's own entity holds the
        /// values.
        /// </summary>
        public void RunForAggregation(string pathpq, CdAggregation cda)
        {
            diz = IDizionarioFactoryMgd.getFactory().getDizionario("cdbimpqset.dll");
            if (diz == null)
                return;

            if (PropertyInfos == null)
            {
                PropertyInfos = new List<PropertyInfo>();
                int count = unmgdGetPropertyInfoSize();
                for (int i = 0; i < count; i++)
                {
                    int ty = 0;
                    StringBuilder name = new StringBuilder(256);
                    int priority = 0;
                    unmgdGetPropertyInfo(i, ref ty, name, ref priority);
                    PropertyInfos.Add(new PropertyInfo(ty, name.ToString(), priority));
                }
                PropertyInfos = PropertyInfos.OrderBy(t => t.Priority).ToList();
            }

            CdObjectsManager.Init();
            ifcver = CdObjectsManager.GetIFCVersion();

            folderScenario = pathpq;

            //Recupero PropertySet dalla cartella
            pathPset = pathpq + "\\PropertySet";
            pathQset = pathpq + "\\QuantitySet";

            if (!Directory.Exists(pathPset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Property Set non trovata!"), "CIVIL Design");
                return;
            }
            if (!Directory.Exists(pathQset))
            {
                MessageBox.Show(diz.TrMsg("Cartella delle Quantity Set non trovata!"), "CIVIL Design");
                return;
            }

            if (cda is CdAssembly)
                objType = (int)BIM_OBJ.AggregationType.IfcElementassembly;
            else
                objType = (int)BIM_OBJ.AggregationType.CdGroup;

            string ifcClass = CdObjectsManager.GetObjectIfcClass(objType);
            int res = LoadPQsets(ifcClass);
            if (res == 0)
                return;
            // A null entity ends the method before the form, after LoadPQsets has already filled
            // the class.
            entId = cda.GetEntityID();
            if (entId == null)
                return;
            LoadEntityData(ifcClass);

            FormPQSet frm = new FormPQSet(this, diz, "CDBIMAGG", ifcver, null, "");
            if (frm.ShowDialog() == DialogResult.OK)
            {
                SaveEntityData();
            }
        }

        #endregion
    }
}
