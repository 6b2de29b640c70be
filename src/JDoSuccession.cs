/*
 * Runs the end-of-year succession as a coroutine that charges costs to the scenario budget and
 * hands per-cell work to pooled threads. The phases run in order: game rules and toggled action
 * objects, animal occurrence, inventarisation result maps, then one worker per cell that needs
 * succession (inventarisation, measures, normal and species succession). After that come a
 * water-map pass per changed cell, spawning on the main thread and the final game rules. Workers
 * share the activeThreads counter, the lock on this instance, the static Info.resultMaps and the
 * locked spawnList. The coroutine waits for the counter to reach zero between phases, and
 * isDoingSuccession stays true until the last phase ends.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

/**
 * This game component is responsible for handling the succession of the real ecological functions at the end of the year of your city.
 * 
 * Note the following:
 * - processing is done per terrain cell of 64x64 tiles, on pooled threads
 * - each cell has a succession bitmap with one bit for every tile, bit value is 1 if it should be processed
 * - the main caller of the succession is non-blocking and should show a progress bar to the user 
 */
public class JDoSuccession : MonoBehaviour {
	/** Size of a calculation cell in tiles. */
	private const int CELL_SIZE = 64;

	/** Research type preceding the first inventarisation research type. */
	private const int INVENTARISATION_RESEARCH_BASE = 32;
	
	/**  Singleton instance for processing, due to the threaded nature. */
	private static JDoSuccession self = null;

	/** Number of active processing threads, reset to zero when finished. */
	private volatile int activeThreads;

	/** Flag to indicate processing is in progress. */
	private static bool isDoingSuccession = false;

	/** List of spawn jobs */
	private List<Spawn> spawnList = new List<Spawn>();

	/** Is the doing-succession-process active. */
	public static bool IsDoingSuccession {
		get { return isDoingSuccession; }
	}
	
	private void Awake() {
		self = this;
	}
	
	/**
	 * Handle action processing. Does not perform costs calculation.
	 */
	private int ProcessAction(JCellData cell, ref JCellData.AnimalData[,] animalData, EActionTypes action, byte[] successionMask, JAreaMapCell mapCell) {
		// The low four bits of the action are the value the measure map stores for it. Only tiles
		// that carry that value and are set in the succession bitmap take part. The return value
		// is the number of tiles that DoCellSuccession charges for.
		int val = (int)action & 15;
		int count = 0;
		int bitMask = 0x80;
		int newData = 0;
		int dataIndex = 0;
		EAnimalTypes animal = EAnimalTypes.UNDEFINED;
		switch(action) {
		case EActionTypes.BegrazenGallowaysIntJaarRond:
		case EActionTypes.BegrazenGallowaysIntNaBloei:
		case EActionTypes.BegrazenGallowaysExtJaarRond:
		case EActionTypes.BegrazenGallowaysExtNaBloei:
			animal = EAnimalTypes.Galloway;
			break;
		case EActionTypes.BegrazenKoeienIntJaarRond:
		case EActionTypes.BegrazenKoeienIntNaBloei:
		case EActionTypes.BegrazenKoeienExtJaarRond:
		case EActionTypes.BegrazenKoeienExtNaBloei:
			animal = EAnimalTypes.FrieseKoe;
			break;
		case EActionTypes.BegrazenKoniksIntJaarRond:
		case EActionTypes.BegrazenKoniksIntNaBloei:
		case EActionTypes.BegrazenKoniksExtJaarRond:
		case EActionTypes.BegrazenKoniksExtNaBloei:
			animal = EAnimalTypes.KoniksPaard;
			break;
		case EActionTypes.BegrazenSchapenIntJaarRond:
		case EActionTypes.BegrazenSchapenIntNaBloei:
		case EActionTypes.BegrazenSchapenExtJaarRond:
		case EActionTypes.BegrazenSchapenExtNaBloei:
			animal = EAnimalTypes.Schaap;
			break;
		default:
			break;
		}
		
		for(int ty = 0; ty < CELL_SIZE; ty++) {
			for(int tx = 0; tx < CELL_SIZE; tx++) {
				// The bitmap is read least significant bit first, eight tiles per byte, row by row
				// with tx fastest. Starting bitMask at 0x80 makes the first tile load byte 0. Tile
				// (9, 0) is bit 1 of byte 1, and a full cell uses 512 bytes.
				if (bitMask == 0x80) {
					newData = successionMask[dataIndex++];
					bitMask = 0x01;
				} else {
					bitMask <<= 1;
				}
				if ((newData & bitMask) != 0 && mapCell.Get(tx, ty) == val) {
					if ((cell.GetSpecial(tx, ty) & (CELL_SIZE)) != 0) {
						continue;
					}
					JXVegetation vegetation = cell.GetVegetation(tx, ty);
					// A tile whose vegetation rejects the measure is dropped from the measure map
					// before count is raised, so it costs nothing.
					if (!vegetation.IsValidMeasure(action)) {
						mapCell.Clear(tx, ty);
						continue;
					}
					// A tile is counted, and later charged costPerTile, even when its succession
					// step settles it and removes it from the map.
					count++;
					bool isSettled = cell.CalculateSuccession(tx, ty, action);
					if (isSettled) {
						mapCell.Clear(tx, ty);
					} else if (animal != EAnimalTypes.UNDEFINED) {
						// Tiles are grouped in 4x4 blocks on a 16 x 16 grid, so tile (13, 6) falls
						// in block (3, 1). The first grazing tile of a block claims it, and a
						// later one replaces it when RndValue is below 0.2.
						int wx = tx >> 2;
						int wy = ty >> 2;
						// The grid is created only on demand and is shared through ref by every
						// action of the cell, so DoCellSuccession still sees null when no grazing
						// tile was recorded.
						if (animalData == null) {
							animalData = new JCellData.AnimalData[16, 16];
						}
						if (animalData[wy, wx] == null || cell.RndValue() < 0.2f) {
							JCellData.AnimalData ad = new JCellData.AnimalData(cell, animal, tx, ty);
							animalData[wy, wx] = ad;
						}
					}
				}
			}
		}
		return count;
	}
	
	/**
	 * Normal succession refers to the 'background' succession for arable, grazing and environment projects
	 * and does not intrinsically change the vegetation.
	 */
	private int ProcessNormalSuccession(JCellData cell, byte[] successionMask) {
		// Uses the same bitmap walk as ProcessAction and applies a GeenActie succession step to
		// every marked tile, except tiles that have any of the 192 special bits set.
		int count = 0;
		int bitMask = 0x80;
		int newData = 0;
		int dataIndex = 0;
		for(int ty = 0; ty < CELL_SIZE; ty++) {
			for(int tx = 0; tx < CELL_SIZE; tx++) {
				if (bitMask == 0x80) {
					newData = successionMask[dataIndex++];
					bitMask = 0x01;
				} else {
					bitMask <<= 1;
				}
				if ((newData & bitMask) != 0) {
					if ((cell.GetSpecial(tx, ty) & 192) != 0) {
						continue;
					}
					count++;
					cell.CalculateSuccession(tx, ty, EActionTypes.GeenActie);
				}
			}
		}
		return count;
	}

	// Spawning
	public class Spawn {
		/// <summary>
		/// A candidate map tile where a species may appear. Worker threads create these, and
		/// SpawnSpecies consumes them on the main thread.
		/// </summary>
		public readonly JSpecies species;
		public readonly int x;
		public readonly int y;
		
		public Spawn(JSpecies species, int x, int y) {
			this.species = species;
			this.x = x;
			this.y = y;
		}
	}
	
	/**
	 * Handle species succession
	 */
	private int ProcessSpecies(JScenario scenario, JCellData cell, JSpecies species, byte[] successionMask) {
		// Only marked tiles where the species already has a value above zero are updated. The
		// result counts the tiles where it is still above zero afterwards.
		int speciesIndex = species.index;
		int count = 0;		
		int bitMask = 0x80;
		int newData = 0;
		int dataIndex = 0;

		List<Spawn> localSpawn = new List<Spawn>();
		
		for(int ty = 0; ty < CELL_SIZE; ty++) {
			for(int tx = 0; tx < CELL_SIZE; tx++) {
				if (bitMask == 0x80) {
					newData = successionMask[dataIndex++];
					bitMask = 0x01;
				} else {
					bitMask <<= 1;
				}
				if ((newData & bitMask) != 0) {
					int curValue = cell.GetSpeciesValue(tx, ty, speciesIndex);
					if (curValue > 0) {
						JXVegetation vegetation = cell.GetVegetation(tx, ty);
						int delta = 0;
						foreach (JSpecies.Rule rule in species.rules) {
							// Each rule draws its own chance. A rule applies when it lists no
							// vegetations or one of them is compatible, and when every condition,
							// scaled from 0..255 to 0..1, lies within min and max. The deltas of
							// all applying rules add up.
							if (cell.RndRange(0.0f, 1.0f) <= rule.chance) {
								bool vegetationMatch = rule.vegetations.Length == 0;
								foreach (JSpecies.Vegetation vegetationRule in rule.vegetations) {
									if (vegetationRule.isCompatible(vegetation)) {
										vegetationMatch = true;
										break;
									}
								}							
								if (vegetationMatch) {
									bool conditionsMatch = true;
									foreach (JSpecies.Parameter condition in rule.conditions) {
										float tv = cell.GetData(condition.type, tx, ty) / 255.0f;
										if (tv < condition.min || tv > condition.max) {
											conditionsMatch = false;
											break;
										}
									}
									if (conditionsMatch) {
										delta += rule.delta;
									}
								}
							}
						}
						
						// Values stay within 0..3: a value of 2 with applying rules of +1 and +2
						// becomes 3, and a large negative sum ends at 0.
						int newValue = Mathf.Clamp(curValue + delta, 0, 3);
						count += newValue > 0 ? 1 : 0;
						if (newValue != curValue) {
							cell.SetSpeciesValue(tx, ty, speciesIndex, newValue);						
						}

						if (newValue > 0) {
							// There are spawnCount + value * spawnMultiplier attempts, for example
							// 1 + 3 * 2 = 7. Each picks a random angle and a distance between 1
							// and spawnRadius and adds the cell offset to get map coordinates.
							// Points outside the map are dropped.
							for(int i = species.spawnCount + (newValue * species.spawnMultiplier); i > 0; i--) {
								float angle = cell.RndRange(0.0f, 360.0f);
								float dist = cell.RndRange(1.0f, (float)species.spawnRadius);	
								int x = Mathf.RoundToInt(Mathf.Sin(angle) * dist) + tx + cell.xOffset;
								int y = Mathf.RoundToInt(Mathf.Cos(angle) * dist) + ty + cell.yOffset;

								if (x >= 0 && y >= 0 && x < scenario.data.width && y < scenario.data.height) {
									Spawn spawn = new Spawn(species, x, y);
									localSpawn.Add(spawn);
								}
							}
						}
					}
				}
			}
		}

		// Gathering candidates locally means the shared list is locked once per species per cell
		// rather than once per candidate.
		if (localSpawn.Count > 0) {
			// Ignore possible race conditions: either another thread already added more info, or will add more later.
			lock(this.spawnList) {
				this.spawnList.AddRange(localSpawn);					
			} // lock
		}
		
		return count;
	}

	/**
	 * Handle new inventarisation results
	 */
	private void DoInventarisation(int cx, int cy, JCellData cell, JAreaMapCell mapCell) {
		// Index i from 1 to 8 reads plant species i - 1, and 9 upward reads animal species i - 9.
		// Only tiles whose inventarisation value equals i are written, with the species value plus
		// one, so every written tile holds at least 1.
		for(int i = 1; i < Info.resultMaps.Length; i++) {
			if (Info.resultMaps[i] != null && mapCell.GetCount(i) > 0) {
				JAreaMapCell resultMapCell = Info.resultMaps[i].GetCell(cx, cy);
				if (i > 8) {
					// Animal species
					for(int j=0; j<CELL_SIZE; j++) {
						for(int k=0; k<CELL_SIZE; k++) {
							if (mapCell.Get(k, j) == i) {
								resultMapCell.Set(k, j, cell.GetAnimalSpeciesValue(k, j, i - 9) + 1);
							}
						}
					}
				} else {
					// Plant species
					for(int j=0; j<CELL_SIZE; j++) {
						for(int k=0; k<CELL_SIZE; k++) {
							if (mapCell.Get(k, j) == i) {
								resultMapCell.Set(k, j, cell.GetSpeciesValue(k, j, i - 1) + 1);
							}
						}
					}
				}
			}
		}
	}

	/**
	 * Entry point for each thread processing a cell
	 */
	private void DoCellSuccession(object infoO) {
		// Measure costs pile up here and reach the budget only once, under the lock, when the
		// thread ends.
		long localCost = 0;
		MyThreadData cinfo = (MyThreadData)infoO;
		Info sinfo = cinfo.info;
		try {
			JCellData cell = sinfo.data.GetCell(cinfo.cx, cinfo.cy);
			cell.ClearSpecialWithMask(191);
			byte[] successionMask = cell.GetSuccessionBitmap();
			
			// Without progress only normal succession runs; inventarisation, measures, animals and
			// species all need it.
			if (sinfo.progress != null) {
				if (sinfo.progress.HasInventarisationMap()) {
					JInventarisationMap inventarisationMap = sinfo.progress.GetInventarisationMap();
					JAreaMapCell mapCell = inventarisationMap.GetCell(cinfo.cx, cinfo.cy);
					DoInventarisation(cinfo.cx, cinfo.cy, cell, mapCell);
				}
				JCellData.AnimalData[,] newAnimalData = null;
				if (sinfo.progress.allowMeasures) {
					// Every action group with a measure map is visited. An action runs only when
					// its low-four-bit value occurs in this cell, and it costs processed tiles
					// times costPerTile; 40 tiles at 25 add 1000.
					foreach(EActionGroups grp in Enum.GetValues(typeof(EActionGroups))) {
						
						if (!sinfo.progress.HasMeasureMap(grp)) { continue; }
						
						JMeasureMap areaMap = sinfo.progress.GetMeasureMap(grp);
						JAreaMapCell mapCell = areaMap.GetCell(cinfo.cx, cinfo.cy);
						if (mapCell.IsEmpty()) { continue; }
						
						foreach(EActionTypes action in EnumExtensions.GetActionTypesForGroup(grp)) {
							int val = (int)action & 15;
							if (mapCell.GetCount(val) <= 0) { continue; }
							int count = ProcessAction(cell, ref newAnimalData, action, successionMask, mapCell);
							localCost += count * sinfo.scenario.GetActionInfo(action).costPerTile;
						}
					}
				}
				// Null clears the cell's succession animals when no grazing tile was recorded;
				// otherwise the 16 x 16 grid is reduced to a list of its filled blocks.
				if (newAnimalData == null) {
					cell.SetNewSuccessionAnimals(null);
				} else {
					// Compact AnimalData[,] to List<AnimalData>
					List<JCellData.AnimalData> alad = new List<JCellData.AnimalData>();
					foreach(JCellData.AnimalData animalData in newAnimalData) {
						if (animalData != null) {
							alad.Add(animalData);
						}
					}
					cell.SetNewSuccessionAnimals(alad);
				}
			}
			// Normal succession runs after the measures on the same bitmap whenever the scenario
			// enables it, with or without progress.
			if (sinfo.scenario.normalSuccessionActive) {
				ProcessNormalSuccession(cell, successionMask);
			}
			if (sinfo.progress != null) {
				foreach(JSpecies species in sinfo.scenario.species) {
					ProcessSpecies(sinfo.scenario, cell, species, successionMask);
				}
			}
		} catch(System.Exception e) {
			Debug.LogError(e.Message + " @ " + e.StackTrace);
		}
		// Done
		lock(this) {
			if (sinfo.progress != null) {
				sinfo.progress.budget -= localCost;
			}
			activeThreads--;
		}
	}

	/**
	 * Handle water map updates
	 */
	private void DoUpdateWaterMap(object threadData) {
		MyThreadData2 cinfo = (MyThreadData2)threadData;
		JCellData cell = cinfo.cell;
		JTerrainData data = cinfo.scenario.data;
		try {
			// Check all changed terrain.
			int xOffset = cell.xOffset;
			int yOffset = cell.yOffset;
			byte[] successionMask = cell.GetSuccessionBitmap();
			int dataIndex = 0;
			int bitMask = 0x80;
			int newData = 0;
			for(int ty = 0; ty < CELL_SIZE; ty++) {
				for(int tx = 0; tx < CELL_SIZE; tx++) {
					if (bitMask == 0x80) {
						newData = successionMask[dataIndex++];
						bitMask = 0x01;
					} else {
						bitMask <<= 1;
					}
					if ((newData & bitMask) != 0) {
						data.UpdateAdjustedWaterMap(tx + xOffset, ty + yOffset);
					}
				}
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
		// Done
		lock(this) {
			activeThreads--;
		}
	}

	
	/**
	 * Keep some information about the data being processed.
	 */
	private class Info {
		public readonly JScenario scenario;
		public readonly JScenarioProgress progress;
		public readonly JTerrainData data;
		/// <summary>
		/// Static, so workers reach the result maps without their being passed in. COSuccession
		/// fills it before any worker is queued and nulls it after merging.
		/// </summary>
		public static JInventarisationResultMap[] resultMaps;
	
		public Info(JScenario s) {
			this.scenario = s;
			this.progress = s.progress;
			this.data = s.data;
		}
	}
	/// <summary>
	/// Work item for DoCellSuccession: the shared Info plus the cell coordinates.
	/// </summary>
	private class MyThreadData {
		public readonly Info info;
		public readonly int cx;
		public readonly int cy;
		
		public MyThreadData(Info i, int cx, int cy)
		{
			this.info = i;
			this.cx = cx;
			this.cy = cy;
		}
	}

	/// <summary>
	/// Work item for DoUpdateWaterMap, which takes the cell object itself instead of coordinates.
	/// </summary>
	private class MyThreadData2 {
		public readonly JScenario scenario;
		public readonly JCellData cell;
		
		public MyThreadData2(JScenario scenario, JCellData cell)
		{
			this.scenario = scenario;
			this.cell = cell;
		}
	}

	/// <summary>
	/// Runs on the main thread after both worker phases have drained, so it reads spawnList without
	/// locking and can use UnityEngine.Random. A candidate only spawns on a tile where the species
	/// value is 0 and succession is calculated. The first canSpawn rule that passes its chance,
	/// vegetation and conditions sets the value to 1. A later duplicate for the same tile then
	/// finds 1 and is skipped.
	/// </summary>
	private void SpawnSpecies(JScenario scenario) {
		JTerrainData data = scenario.data;
		foreach(Spawn spawn in this.spawnList) {
			int x = spawn.x;
			int y = spawn.y;
			JSpecies species = spawn.species;
			
			if (data.GetSpecies(x, y, species.index) == 0 && data.NeedCalculateSuccession(x, y)) {
				JXVegetation vegetation = data.GetVegetation(x, y);
				bool spawned = false;
				foreach (JSpecies.Rule rule in species.rules) {
					if (rule.canSpawn && rule.chance >= UnityEngine.Random.value) {
						bool vegetationMatch = rule.vegetations.Length == 0;
						foreach (JSpecies.Vegetation vegetationRule in rule.vegetations) {
							if (vegetationRule.isCompatible(vegetation)) {
								vegetationMatch = true;
								break;
							}
						}							
						if (vegetationMatch) {
							spawned = true;
							foreach (JSpecies.Parameter condition in rule.conditions) {
								float tv = data.GetData(condition.type, x, y) / 255.0f;
								if (condition.min > tv || condition.max < tv) {
									spawned = false;
									break;
								}
							}
						}
						if (spawned) {
							break;
						}
					}
				}
				if (spawned) {
					data.SetSpecies(x, y, species.index, 1);
				}
			}
		}
		this.spawnList.Clear();
	}

	/**
	 * Initialize the succession process. Return false when already in succession process.
	 */
	public static bool StartSuccession(JScenario scenario) {
		// Refuses while a run is active or before any instance has run Awake.
		if (isDoingSuccession || !self) {
			return false;
		}
		isDoingSuccession = true;
		// Returns at once; callers poll IsDoingSuccession, which turns false at the end of
		// COSuccession.
		self.StartCoroutine(self.COSuccession(scenario));
		return true;
	}
	
	// Generator method to run a couple of times per update
	private IEnumerator COSuccession(JScenario scenario) {
		Info sinfo = new Info(scenario);	
		bool hasProgress = scenario.progress != null;

		// Yields so the caller's frame completes before the first phase runs.
		yield return 0;

		// Initialize actions
		if (hasProgress) {
			scenario.RunGameRules(JGameRule.M_BEFORE_SUCCESSION);
			foreach(JScenario.ActionInfo info in scenario.actions.Values) {
				JScenario.ActionGroup grp = info.actionGroup;
				if (grp != null) {
					EcoBaseFunction influenceFn = null;
					// Script functions are looked up by action name plus "Invloed" or "Item"; a
					// missing one is simply not called.
					scenario.context.functions.TryGetValue(info.action.ToString() + "Invloed", out influenceFn);
					EcoBaseFunction objectFn = null;
					scenario.context.functions.TryGetValue(info.action.ToString() + "Item", out objectFn);
					int index = 0;
					foreach(JScenario.ActionObject obj in grp.objects) {
						// isChanged marks a requested toggle. Flipping isEnabled applies it, and
						// switching on charges costPerTile once for the object.
						if (obj.isChanged) {
							// Check on what has been toggled: turned on or turned off.
							obj.isEnabled = !obj.isEnabled;
							if (obj.isEnabled) {
								scenario.progress.budget -= info.costPerTile;
							}
							obj.isChanged = false;
							// "Keuze 1 Item
							if (objectFn != null) {
								try {
									objectFn.Execute(scenario.context, new EcoValue[] {
										new EcoNumberValue(index),
										EcoBoolValue.Cast(obj.isEnabled)
									});
								} catch (System.Exception e) {
									UnityEngine.Debug.LogException(e);
								}
							}
							// "Keuze 2 Invloed"
							if (influenceFn != null) {
								foreach(InfluenceCoordinate c in obj.influence) {
									try {
										// Called once per influence coordinate with a tile
										// variable, the object index, the coordinate value and the
										// enabled state. Each call's exception is logged so the
										// remaining coordinates still run.
										influenceFn.Execute(scenario.context, new EcoValue[] {
											new EcoTileVar(scenario.context, c.x, c.y, "__internal__"),
											new EcoNumberValue(index),
											new EcoNumberValue(c.v),
											EcoBoolValue.Cast(obj.isEnabled)
										});
									} catch (System.Exception e) {
										UnityEngine.Debug.LogException(e);
									}
								}
							}
						}
						// Counts every object, changed or not, so scripts receive the object's
						// position in grp.objects.
						index++;
					}
				}
			}
		}

		// Spawn animals
		if (hasProgress) {
			foreach(JAnimalSpecies species in scenario.animalSpecies) {
				var distanceMap = new JDistanceMap(scenario, species);
				distanceMap.CalcOccurance();
			}
		}
		
		// Calc inventarisation maps
		if (hasProgress && scenario.progress.HasInventarisationMap()) {
			// There are 16 slots, and only indices 1..15 are filled. The research type is 32 + i,
			// so i = 3 gives 35, charged costPerTile times the tiles marked with 3.
			Info.resultMaps = new JInventarisationResultMap[16];
			JInventarisationMap inventarisationMap = scenario.progress.GetInventarisationMap();
			for(int i=1; i<16; i++) {
				int count = inventarisationMap.Count(i);
				if (count > 0) {
					Info.resultMaps[i] = new JInventarisationResultMap(scenario, (EResearchTypes)(INVENTARISATION_RESEARCH_BASE + i), scenario.progress.year);
					scenario.progress.budget -= scenario.research[(EResearchTypes)(INVENTARISATION_RESEARCH_BASE + i)].costPerTile * count;
				}
			}
		}
		
		// Do the job.
		for(int cy = 0; cy < sinfo.data.cHeight; cy++) {
			for(int cx = 0; cx < sinfo.data.cWidth; cx++) {
				// Research points and measuring.
				long costForCell = JResearchPointsMgr.DoSuccessionAtCell(cx, cy);
				lock(this) {
					if (scenario.progress != null) {
						scenario.progress.budget -= costForCell;						
					}
				}
				if (sinfo.data.CellNeedsCalculateSuccession(cx, cy)) {
					// Creating threads is costly, but so are garbage collections
					lock(this) {
						// The count rises before queueing, so the wait loops cannot see zero
						// before the worker has started.
						activeThreads++;						
					}
					MyThreadData info = new MyThreadData(sinfo, cx, cy);
					ThreadPool.QueueUserWorkItem(self.DoCellSuccession, info);
				}
				// Each cell takes at least one frame, then the loop waits while more than 4
				// workers are active, so at most 5 are in flight after an increment.
				yield return 0;
				while(activeThreads > 4) {
					yield return 0;
				}
			}
		}
		// Ensure threads are done.
		while(activeThreads > 0) {
			yield return 0;
		}			
		if (hasProgress) {
			scenario.RunGameRules(JGameRule.M_AFTER_MEASURE);
		}

		// Update areas that are impassible from one side (impassible barriers)
		foreach (JCellData cell in sinfo.data.cells) {
			if (cell.NeedCalculateSuccession()) {
				lock(this) {
					activeThreads++;
				}
				MyThreadData2 info = new MyThreadData2(scenario, cell);
				ThreadPool.QueueUserWorkItem(self.DoUpdateWaterMap, info);
				yield return 0;
				while(activeThreads > 4) {
					yield return 0;
				}
			}
		}
		// Ensure threads are done.
		while(activeThreads > 0) {
			yield return 0;
		}

		yield return 0;
		// SpawningSpecies
		SpawnSpecies(scenario);
		
		// Cleanup inventarisation maps
		if (hasProgress && scenario.progress.HasInventarisationMap()) {
			// The result maps move into progress and the static is cleared, so workers of a later
			// run never see this run's maps.
			scenario.progress.ClearInventarisationMap();
			foreach(JInventarisationResultMap resultMap in Info.resultMaps) {
				if (resultMap != null) {
					scenario.progress.AddInventarisationResultMap(resultMap);
				}
			}
			Info.resultMaps = null;
		}
		if (hasProgress) {
			scenario.RunGameRules(JGameRule.M_AFTER_RESEARCH);
		}
		
		yield return 0;
		if (hasProgress) {
			scenario.RunGameRules(JGameRule.M_AFTER_SUCCESSION);
		}
		// Cleared last, so StartSuccession keeps refusing until the final game rules have run.
		isDoingSuccession = false;
	}
	
}
