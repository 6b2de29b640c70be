/*
 * Stores, loads and saves one 64×64-tile terrain cell and turns it into render data. The cell
 * holds heights, water levels, per-tile succession/vegetation/variant/special bytes, parameter
 * layers, species bitmaps, succession and target bitmaps, buildings and animals. The per-tile
 * getters and setters call Load whenever isLoaded is false; Load reads a tagged binary file or
 * builds empty arrays, and TryRelease drops the arrays so a later access reloads them. Setters
 * raise isChanged, isHeightmapChanged and areTilesChanged, which drive SaveIfNeeded,
 * GenerateHeightmap and the tree/sticker rebuild. Rendering runs PrepareAsyncPart, then
 * AddElementsAsyncPart, then AddObjects; RemoveAllObjects, BecameInvisible and TryCleanup undo it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using System.Threading;

/// <summary>
/// Each instance covers tiles xOffset..xOffset+63 and yOffset..yOffset+63 of the scenario grid, and
/// it reaches its neighbours through scenario.data.cells to keep shared border values equal.
/// </summary>
public class JCellData
{
    /// <summary>
    /// Tells HandleBorders which of the three border-padded float arrays to write into a
    /// neighbouring cell.
    /// </summary>
    private enum EHandleSpecial { heights, waterHeights, adjustedWaterHeights }

    /// <summary>
    /// One placed animal. x and y are tile coordinates inside the owning cell and are saved as
    /// single bytes, so only 0..255 survive a save and load. go is filled in when the animal is
    /// spawned.
    /// </summary>
    public class AnimalData
    {
        public readonly JCellData cell;
        public readonly EAnimalTypes t;
        public readonly int x, y;
        /// <summary>
        /// Spawned object while the cell is shown; PlaceAnimal, UpdateShownSuccessionAnimals and
        /// AddObjects assign it.
        /// </summary>
        public GameObject go;
        public AnimalData(JCellData cell, EAnimalTypes t, int x, int y) { this.cell = cell; this.t = t; this.x = x; this.y = y; }
    }

    /// <summary>
    /// Packed per-tile values for one species plus the number of tiles with a nonzero value. The
    /// Clear methods set the whole entry to null instead of letting count reach zero, so a null
    /// slot means the species is absent from the cell.
    /// </summary>
    private class SpeciesData
    {
        /// <summary>
        /// Number of nonzero slots in bitmap; the Set methods raise it only when a zero slot
        /// becomes nonzero.
        /// </summary>
        public int count;
        public byte[] bitmap;
    }

    /// <summary>
    /// Transform of one scattered decoration object, with position in cell tile units.
    /// AddElementsAsyncPart fills these lists and AddObjects scales x and z by the render scale
    /// when it builds GameObjects.
    /// </summary>
    private class GOData
    {
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion rotation;
    }

    /// <summary>
    /// A placed building. The cell groups these by building.matName, so buildings that share a
    /// material can be merged into one mesh in AddObjects.
    /// </summary>
    public class BuildingData
    {
        public JElements.BuildingWrapper building;
        /// <summary>
        /// Position in cell-local units. AddObjects and ExportBuildings multiply only x and z by
        /// the render scale; y is used unscaled.
        /// </summary>
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion rotation;
    }

    /// <summary>
    /// Number of target map slots. It sizes targetMaps and bounds the save loop, so a stored
    /// "targetmapN" tag needs N below this value.
    /// </summary>
    public const int TARGET_MAP_COUNT = 8;
    /// <summary>
    /// The low four bits of a modus byte say where the cell data lives: 0 none, 1 scenario folder,
    /// 2 save-game folder. SUCCESSION_MASK is bit 16, so a save-game cell that needs succession has
    /// modus 2 | 16 = 18.
    /// </summary>
    private const byte NOT_EXIST = 0;
    private const byte USE_SCENE_LOC = 1;
    private const byte USE_SAVEGAME_LOC = 2;
    private const byte SUCCESSION_MASK = 16;
    /// <summary>
    /// CELL_SIZE equals 1 &lt;&lt; CELL_SIZE2EXP. That makes (y &lt;&lt; 6) | x the row-major index
    /// into every 4096-entry per-tile array for x in 0..63; for example x = 5, y = 2 gives 133.
    /// </summary>
    private const int CELL_SIZE = 64;
    private const int CELL_SIZE2EXP = 6;
    private const int CELL_SIZE2EXP_BITMAP = 3;
    /// <summary>
    /// Hi-res heightmap side: four samples per tile plus one closing edge, 64 * 4 + 1.
    /// </summary>
    private const int HM_SIZE = 257;
    /// <summary>
    /// CopyHeightmap divides by this to turn heights into normalized terrain heights. Tree
    /// positions in AddElementsAsyncPart divide by the same 400 written as a literal.
    /// </summary>
    private const float VERTICAL_SCALE = 400f;

    /// <summary>
    /// MakeSloot lowers a heightmap sample by depth * slootDelta + slootOffset; depth 3 gives 3 *
    /// 0.2 + 1.5 = 2.1. AddObjects also uses slootOffset as the local scale of plain animals.
    /// </summary>
    private const float slootDelta = 0.2f, slootOffset = 1.5f;

    /// <summary>
    /// The thread currently inside Load, or null. Load swaps it in with
    /// Interlocked.CompareExchange, so only one thread reads the file at a time.
    /// </summary>
    private volatile Thread isLoading = null;
    /// <summary>
    /// False after construction and after TryRelease; Load and InitNoData set it true.
    /// </summary>
    public bool isLoaded = false;
    /// <summary>
    /// Whether a data file exists for this cell. When it is false, Load calls InitNoData instead of
    /// reading a file.
    /// </summary>
    private bool hasData = false;
    /// <summary>
    /// Set by every edit. It blocks TryRelease, makes SaveIfNeeded write, and SaveIfNeeded clears
    /// it again.
    /// </summary>
    public bool isChanged = false;
    /// <summary>
    /// Marks heightMap and the water grids as stale. GenerateHeightmap clears it, and SaveIfNeeded,
    /// getHiResHeight, GetCornerHeight and CopyHeightmap regenerate first while it is set.
    /// </summary>
    private bool isHeightmapChanged = false;
    /// <summary>
    /// Tells PrepareAsyncPart and AddElementsAsyncPart to rebuild the cached trees and sticker
    /// tiles; AddElementsAsyncPart resets it.
    /// </summary>
    private bool areTilesChanged = false;
    /// <summary>
    /// Chooses between scenario.saveGamePath and scenario.scenarioPath when Load builds the file
    /// name.
    /// </summary>
    private bool dataInSaveGame = false;
    /// <summary>
    /// Mirrors the succession bit of the modus byte. Load sets it when a "successionbitmap" record
    /// is read, and SaveIfNeeded recomputes it from whether that bitmap still has a set bit.
    /// </summary>
    private bool calculateSuccession = false;

    /// <summary>
    /// True once AddElementsAsyncPart has run and false after BecameInvisible. It decides whether
    /// animal changes are shown at once or deferred.
    /// </summary>
    public bool isVisible;

    /// <summary>
    /// One 4096-byte layer per parameter type. A missing key reads as 0 in GetData, which lets
    /// SetData skip creating a layer for a zero value.
    /// </summary>
    private Dictionary<EParamTypes, byte[]> data;
    /// <summary>
    /// Heights on a 66 × 66 grid with a one-tile border that copies the neighbours' edge tiles, so
    /// tile (x, y) lives at x + 1 + (y + 1) * 66. adjustedWaterHeights stays null until an adjusted
    /// value first differs from the plain water height.
    /// </summary>
    private float[] heights, waterHeights, adjustedWaterHeights;
    /// <summary>
    /// 257 × 257 interpolated terrain samples indexed [y, x], built by GenerateHeightmap and then
    /// carved by MakeSloot.
    /// </summary>
    private float[,] heightMap;
    /// <summary>
    /// Per hi-res sample, the higher of interpolated water and terrain; kept only while the cell
    /// has visible water.
    /// </summary>
    private float[,] hiResWaterHeightMap;
    /// <summary>
    /// Water level at each of the 65 × 65 tile corners; waterVisibleMap marks which corners show
    /// water for MakeWaterMesh.
    /// </summary>
    private float[,] waterHeightMap;
    private bool[,] waterVisibleMap;
    private bool hasVisibleWater = false;
    /// <summary>
    /// The four byte maps hold one entry per tile, 4096 each. successionBitmap holds one bit per
    /// tile in 512 bytes, least significant bit first within each byte.
    /// </summary>
    private byte[] successionMap, vegetationMap, variantMap, specialMap, successionBitmap;

    /// <summary>
    /// Indexed by scenario species index and grown on demand when a higher index is set or read
    /// from file.
    /// </summary>
    private SpeciesData[] speciesData;
    private SpeciesData[] animalSpeciesData;
    public int xIndex, yIndex;
    public int xOffset { get { return xIndex * CELL_SIZE; } }
    public int yOffset { get { return yIndex * CELL_SIZE; } }
    private readonly JScenario scenario;
    /// <summary>
    /// Up to TARGET_MAP_COUNT bitmaps laid out like successionBitmap; the outer array and each map
    /// are created on first use.
    /// </summary>
    private byte[][] targetMaps;
    /// <summary>
    /// Per-cell generator behind the Rnd helpers. AddElementsAsyncPart swaps it for position-seeded
    /// generators and puts it back afterwards.
    /// </summary>
    public System.Random rnd;

    /// <summary>
    /// animals are user-placed and saved. successionAnimals are the current succession result, and
    /// newSuccessionAnimals waits to replace them while the cell is visible.
    /// </summary>
    private List<AnimalData> animals, successionAnimals, newSuccessionAnimals;
    /// <summary>
    /// Buildings keyed by material name. DeleteBuilding removes a key when its last building goes,
    /// so the lists are kept non-empty.
    /// </summary>
    private Dictionary<string, List<BuildingData>> buildings;

    /// <summary>
    /// Loads nothing; data arrays stay null until Load or InitNoData runs.
    /// </summary>
    public JCellData(JScenario scenario, int x, int y)
    {
        this.scenario = scenario;
        xIndex = x;
        yIndex = y;
        isLoaded = false;
        hasData = false;
        rnd = new System.Random();
    }

    /// <summary>
    /// Returns false rather than throwing when data is null after loading.
    /// </summary>
    public bool HasParameterType(EParamTypes t)
    {
        if (!isLoaded) Load();
        return data != null && data.ContainsKey(t);
    }

    /// <summary>
    /// Stores the animal and spawns it right away only if the cell is shown; otherwise AddObjects
    /// spawns it on the next render. The factor 20 is the same tile-to-world scale ExportBuildings
    /// uses.
    /// </summary>
    public void AddAnimal(GameObject parent, EAnimalTypes type, int x, int y)
    {
        if (!isLoaded) Load();
        AnimalData ad = new AnimalData(this, type, x, y);
        animals.Add(ad);
        isChanged = true;
        if (isVisible)
        {
            float scale = 20f;
            PlaceAnimal(parent, ad, xIndex * CELL_SIZE * scale, yIndex * CELL_SIZE * scale, scale);
        }
    }

    /// <summary>
    /// World x is offsetX + (ad.x + 0.5) * scale, the tile centre; ad.x = 3 with scale 20 and
    /// offsetX 1280 gives 1350. Height comes from heightMap sample (y * 4 + 2, x * 4 + 2), the
    /// centre sample of that tile, plus 0.5. heightMap and renderedObjects must already exist.
    /// </summary>
    public void PlaceAnimal(GameObject parent, AnimalData ad, float offsetX, float offsetY, float scale)
    {
        float posX = offsetX + (ad.x + .5f) * scale, posZ = offsetY + (ad.y + .5f) * scale;
        float posY = heightMap[(ad.y << 2) + 2, (ad.x << 2) + 2] + .5f;
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(JElements.GetAnimalPrefab(ad.t), new Vector3(posX, posY, posZ), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
        go.transform.parent = parent.transform;
        go.GetComponent<JAnimal>().animalData = ad;
        ad.go = go;
        // Registering the object lets RemoveAllObjects destroy it when the cell is hidden.
        renderedObjects.Add(go);
    }

    /// <summary>
    /// Only drops the record from the saved list; ad.go is not destroyed here.
    /// </summary>
    public void DeleteAnimal(AnimalData ad)
    {
        if (!isLoaded) Load();
        animals.Remove(ad);
        isChanged = true;
    }

    /// <summary>
    /// While visible, the new list waits for UpdateShownSuccessionAnimals, which can swap the
    /// spawned objects. While hidden, it is applied at once because nothing is spawned.
    /// </summary>
    public void SetNewSuccessionAnimals(List<AnimalData> animalData)
    {
        if (!isLoaded) Load();
        if (isVisible)
        {
            newSuccessionAnimals = animalData;
        }
        else
        {
            // A null argument empties the current list instead of storing null, so the later
            // foreach loops over successionAnimals still work.
            if (animalData == null) successionAnimals.Clear();
            else successionAnimals = animalData;
            newSuccessionAnimals = null;
        }
    }

    /// <summary>
    /// Destroys the objects of the current succession animals, then installs and spawns the pending
    /// list, or empties the list when nothing is pending. Placement uses the same centre-sample
    /// height and scale 20 as AddAnimal.
    /// </summary>
    public void UpdateShownSuccessionAnimals(GameObject parent)
    {
        if (!isLoaded) Load();
        foreach (AnimalData ad in successionAnimals)
            if (ad.go)
            {
                // Taken out of renderedObjects before destruction so RemoveAllObjects does not
                // destroy it a second time.
                renderedObjects.Remove(ad.go);
                UnityEngine.Object.Destroy(ad.go);
            }
        if (newSuccessionAnimals != null)
        {
            successionAnimals = newSuccessionAnimals;
            float scale = 20f;
            float offsetX = scale * xIndex * CELL_SIZE, offsetY = scale * yIndex * CELL_SIZE;
            foreach (AnimalData ad in successionAnimals)
            {
                float posX = offsetX + (ad.x + .5f) * scale, posZ = offsetY + (ad.y + .5f) * scale;
                float posY = heightMap[(ad.y << 2) + 2, (ad.x << 2) + 2] + .5f;
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(JElements.GetAnimalPrefab(ad.t), new Vector3(posX, posY, posZ), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                go.transform.parent = parent.transform;
                go.GetComponent<JAnimal>().animalData = ad;
                ad.go = go;
                renderedObjects.Add(go);
            }
        }
        else
        {
            successionAnimals.Clear();
        }
    }

    public int CountAnimalSpecies(int index)
    {
        if (!isLoaded) Load();
        // An index past the array, or a null slot, both mean no tiles carry the species.
        if (index >= animalSpeciesData.Length || animalSpeciesData[index] == null) return 0;
        return animalSpeciesData[index].count;
    }

    public void ClearAnimalSpecies(int index)
    {
        if (!isLoaded) Load();
        if (index >= animalSpeciesData.Length || animalSpeciesData[index] == null) return;
        animalSpeciesData[index] = null;
        isChanged = true;
    }

    /// <summary>
    /// Animal species use four bits per tile, two tiles per byte, low nibble first. x = 3, y = 1
    /// gives offset 67, byte 33, and the odd offset selects the high nibble.
    /// </summary>
    public int GetAnimalSpeciesValue(int x, int y, int index)
    {
        if (!isLoaded) Load();
        if (index >= animalSpeciesData.Length || animalSpeciesData[index] == null) return 0;
        int offset = (y << CELL_SIZE2EXP) | x;
        SpeciesData sd = animalSpeciesData[index];
        int nibs = sd.bitmap[offset >> 1];
        int v = (nibs >> ((offset & 1) * 4)) & 15;
        return v;
    }

    /// <summary>
    /// The new array is exactly index + 1 long and copies the old slots, so only the requested
    /// index becomes valid.
    /// </summary>
    private void ResizeAnimalSpeciesDataArray(int index)
    {
        SpeciesData[] new_d = new SpeciesData[index + 1];
        for (int i = 0; i < animalSpeciesData.Length; i++)
            new_d[i] = animalSpeciesData[i];
        animalSpeciesData = new_d;
    }

    /// <summary>
    /// Writing 0 clears the slot so the count stays right. A missing species gets a 2048-byte
    /// bitmap, which is 4096 tiles at four bits each.
    /// </summary>
    public void SetAnimalSpeciesValue(int x, int y, int index, int v)
    {
        if (!isLoaded) Load();
        if (v == 0)
        {
            ClearAnimalSpeciesValue(x, y, index);
            return;
        }
        if (index >= animalSpeciesData.Length) ResizeAnimalSpeciesDataArray(index);
        SpeciesData sd = animalSpeciesData[index];
        if (sd == null)
        {
            sd = new SpeciesData();
            sd.bitmap = new byte[512 * 4];
            sd.count = 0;
            animalSpeciesData[index] = sd;
        }
        // The shift picks the nibble: an odd offset shifts by 4. offset >>= 1 then gives the byte,
        // for example offset 67 → byte 33, mask 0xF0.
        int offset = (y << CELL_SIZE2EXP) | x;
        int shift = ((offset & 1) << 2);
        offset >>= 1;
        int nibs = sd.bitmap[offset];
        int mask = 15 << shift;
        // The count goes up only when a zero slot turns nonzero, so overwriting a value does not
        // count the tile twice.
        if ((nibs & mask) == 0) sd.count++;
        nibs = (nibs & ~mask) | (v << shift);
        sd.bitmap[offset] = (byte)nibs;
        isChanged = true;
    }

    /// <summary>
    /// Clearing the last nonzero tile discards the whole SpeciesData, so CountAnimalSpecies then
    /// reports 0 through the null check.
    /// </summary>
    public void ClearAnimalSpeciesValue(int x, int y, int index)
    {
        if (!isLoaded) Load();
        if (index >= animalSpeciesData.Length) return;
        SpeciesData sd = animalSpeciesData[index];
        if (sd == null) return;
        int offset = (y << CELL_SIZE2EXP) | x;
        int shift = ((offset & 1) << 2);
        offset >>= 1;
        int nibs = sd.bitmap[offset];
        int mask = 15 << shift;
        if ((nibs & mask) != 0)
        {
            isChanged = true;
            // With one tile left, nulling the entry replaces the bit clear and the decrement.
            if (sd.count <= 1)
            {
                animalSpeciesData[index] = null;
                return;
            }
            sd.count--;
            nibs &= ~mask;
            sd.bitmap[offset] = (byte)nibs;
        }
    }

    public int CountSpecies(int index)
    {
        if (!isLoaded) Load();
        if (index >= speciesData.Length || speciesData[index] == null) return 0;
        return speciesData[index].count;
    }


    public void ClearSpecies(int index)
    {
        if (!isLoaded) Load();
        if (index >= speciesData.Length || speciesData[index] == null) return;
        speciesData[index] = null;
        isChanged = true;
    }

    /// <summary>
    /// Plant species use two bits per tile, four tiles per byte, lowest pair first. x = 5, y = 0
    /// gives offset 5, byte 1, shift 2, so bits 2–3 hold the value.
    /// </summary>
    public int GetSpeciesValue(int x, int y, int index)
    {
        if (!isLoaded) Load();
        if (index >= speciesData.Length || speciesData[index] == null) return 0;
        int offset = (y << CELL_SIZE2EXP) | x;
        SpeciesData sd = speciesData[index];
        int nibs = sd.bitmap[offset >> 2];
        int v = (nibs >> ((offset & 3) * 2)) & 3;
        return v;
    }

    private void ResizeSpeciesDataArray(int index)
    {
        SpeciesData[] new_d = new SpeciesData[index + 1];
        for (int i = 0; i < speciesData.Length; i++)
            new_d[i] = speciesData[i];
        speciesData = new_d;
    }

    /// <summary>
    /// Same scheme as SetAnimalSpeciesValue but with two-bit slots. A new species gets a 1024-byte
    /// bitmap, which is 4096 tiles at two bits each.
    /// </summary>
    public void SetSpeciesValue(int x, int y, int index, int v)
    {
        if (!isLoaded) Load();
        if (v == 0)
        {
            ClearSpeciesValue(x, y, index);
            return;
        }
        if (index >= speciesData.Length) ResizeSpeciesDataArray(index);
        SpeciesData sd = speciesData[index];
        if (sd == null)
        {
            sd = new SpeciesData();
            sd.bitmap = new byte[512 * 2];
            sd.count = 0;
            speciesData[index] = sd;
        }
        int offset = (y << CELL_SIZE2EXP) | x;
        // Shift is (offset & 3) * 2 and the byte is offset >> 2; offset 5 gives shift 2, byte 1,
        // mask 0x0C.
        int shift = ((offset & 3) << 1);
        offset >>= 2;
        int nibs = sd.bitmap[offset];
        int mask = 3 << shift;
        if ((nibs & mask) == 0) sd.count++;
        nibs = (nibs & ~mask) | (v << shift);
        sd.bitmap[offset] = (byte)nibs;
        isChanged = true;
    }

    /// <summary>
    /// Like ClearAnimalSpeciesValue: removing the last remaining tile nulls the species entry
    /// instead of clearing its bits.
    /// </summary>
    public void ClearSpeciesValue(int x, int y, int index)
    {
        if (!isLoaded) Load();
        if (index >= speciesData.Length) return;
        SpeciesData sd = speciesData[index];
        if (sd == null) return;
        int offset = (y << CELL_SIZE2EXP) | x;
        int shift = ((offset & 3) << 1);
        offset >>= 2;
        int nibs = sd.bitmap[offset];
        int mask = 3 << shift;
        if ((nibs & mask) != 0)
        {
            isChanged = true;
            if (sd.count <= 1)
            {
                speciesData[index] = null;
                return;
            }
            sd.count--;
            nibs &= ~mask;
            sd.bitmap[offset] = (byte)nibs;
        }
    }

    /// <summary>
    /// Index -1 stands for the succession bitmap itself and is reported present whenever succession
    /// is on. Nothing is loaded while calculateSuccession is false.
    /// </summary>
    public bool HasTargetMap(int index)
    {
        if (!calculateSuccession) return false;
        if (!isLoaded) Load();
        if (index == -1) return true;
        if (targetMaps == null || targetMaps[index] == null) return false;
        return true;
    }

    /// <summary>
    /// Index -1 returns successionBitmap; other indexes return the stored map, or null if none was
    /// made.
    /// </summary>
    public byte[] GetTargetMap(int index)
    {
        if (!calculateSuccession) return null;
        if (!isLoaded) Load();
        if (index == -1)
            return successionBitmap;
        if (targetMaps == null)
            return null;
        return targetMaps[index];
    }

    /// <summary>
    /// Only tiles flagged in the succession bitmap can become targets. x = 10, y = 2 gives offset
    /// 138, which sets bit 2 of byte 17 in a 512-byte map created on first use.
    /// </summary>
    public void SetTarget(int index, int x, int y)
    {
        if (NeedCalculateSuccession(x, y))
        {
            if (targetMaps == null)
            {
                targetMaps = new byte[TARGET_MAP_COUNT][];
            }
            if (targetMaps[index] == null)
            {
                targetMaps[index] = new byte[512];
            }
            int offset = (y << CELL_SIZE2EXP) | x;
            int val = 1 << (offset & 7);
            targetMaps[index][offset >> 3] |= (byte)val;
            isChanged = true;
        }
    }

    /// <summary>
    /// Drops the whole map for one index; isChanged is raised only if something was removed.
    /// </summary>
    public void ClearTargetMap(int index)
    {
        if (targetMaps == null || targetMaps[index] == null)
        {
            return;
        }
        targetMaps[index] = null;
        isChanged = true;
    }

    /// <summary>
    /// Clears one bit and frees the map when no bit remains, so HasTargetMap reports it gone. Tiles
    /// outside the succession bitmap are ignored, as in SetTarget.
    /// </summary>
    public void ClearTarget(int index, int x, int y)
    {
        if (NeedCalculateSuccession(x, y))
        {
            if (targetMaps == null)
            {
                return;
            }
            if (targetMaps[index] == null)
            {
                return;
            }
            int offset = (y << CELL_SIZE2EXP) | x;
            int val = 1 << (offset & 7);
            targetMaps[index][offset >> 3] &= (byte)~val;
            // This local only tracks whether the map still has a set bit; the field of the same
            // name is untouched.
            bool hasData = false;
            foreach (byte b in targetMaps[index])
            {
                if (b != 0)
                {
                    hasData = true;
                    break;
                }
            }
            if (!hasData)
            {
                targetMaps[index] = null;
            }
            isChanged = true;
        }
    }

    public bool NeedCalculateSuccession()
    {
        return calculateSuccession;
    }

    /// <summary>
    /// Reads the tile's bit from successionBitmap using the same offset layout as the target maps;
    /// returns false when succession is off or no bitmap exists.
    /// </summary>
    public bool NeedCalculateSuccession(int x, int y)
    {
        if (!calculateSuccession)
            return false;
        if (!isLoaded) Load();
        if (successionBitmap == null)
            return false;
        int offset = (y << CELL_SIZE2EXP) | x;
        int v1 = successionBitmap[offset >> 3];
        int v2 = 1 << (offset & 7);
        return ((v1 & v2) != 0);
    }

    /// <summary>
    /// Creating the bitmap here also turns calculateSuccession on, so HasTargetMap, SetTarget and
    /// the save path start taking part.
    /// </summary>
    public void SetNeedCalculateSuccession(int x, int y)
    {
        if (!isLoaded) Load();
        if (successionBitmap == null)
        {
            successionBitmap = new byte[512];
        }
        int offset = (y << 6) | x;
        int val = 1 << (offset & 7);
        successionBitmap[offset >> 3] |= (byte)val;
        calculateSuccession = true;
        isChanged = true;
    }

    /// <summary>
    /// Removing the layer makes GetData return 0 for every tile of that type.
    /// </summary>
    public void ClearParamType(EParamTypes t)
    {
        if (!isLoaded) Load();
        if (data.ContainsKey(t))
        {
            data.Remove(t);
            isChanged = true;
        }
    }

    /// <summary>
    /// Zeroes every parameter value on tiles outside the succession bitmap and removes any layer
    /// that ends up with no nonzero value inside it. Without a bitmap, every layer is dropped.
    /// </summary>
    public void RemoveUnusedParameters()
    {
        if (!isLoaded) Load();
        if (successionBitmap == null)
        {
            data.Clear();
            isChanged = true;
            return;
        }
        byte[] scBitmap = successionBitmap;
        EParamTypes[] avEnum = (EParamTypes[])Enum.GetValues(typeof(EParamTypes));
        foreach (EParamTypes t in avEnum)
        {
            if (data.ContainsKey(t))
            {
                byte[] dataOfT = data[t];
                int len = dataOfT.Length;
                int count = 0;
                int rptr = 0;
                // The mask starts at 128 so the first pass loads bitmap byte 0 and sets mask to 1.
                // It then walks bits from low to high, one byte per eight tiles, which matches the
                // offset & 7 bit order used elsewhere.
                int mask = 128;
                int curBmp = 0;
                for (int i = 0; i < len; i++)
                {
                    if (mask == 128)
                    {
                        curBmp = scBitmap[rptr++];
                        mask = 1;
                    }
                    else
                    {
                        mask <<= 1;
                    }
                    // count only includes nonzero values on flagged tiles, because values on
                    // unflagged tiles are zeroed in the else branch.
                    if ((curBmp & mask) != 0)
                    {
                        if (dataOfT[i] != 0)
                            count++;
                    }
                    else if (dataOfT[i] != 0)
                    {
                        dataOfT[i] = 0;
                        isChanged = true;
                    }
                }
                if (count == 0)
                {
                    data.Remove(t);
                    isChanged = true;
                }
            }
        }
    }

    /// <summary>
    /// Turns succession off for the whole cell by dropping the bitmap; target maps are then cleared
    /// on the next load or skipped by the next save.
    /// </summary>
    public void ClearNeedCalculateSuccession()
    {
        if (!calculateSuccession)
            return;
        if (!isLoaded) Load();
        if (successionBitmap == null)
            return;
        successionBitmap = null;
        calculateSuccession = false;
        isChanged = true;
    }


    public void ClearNeedCalculateSuccession(int x, int y)
    {
        if (!calculateSuccession)
            return;
        if (!isLoaded) Load();
        if (successionBitmap == null)
            return;
        // Clears the tile's bit. Once no byte is nonzero, succession is turned off and the bitmap
        // is dropped.
        int offset = (y << 6) | x;
        int val = ~(1 << (offset & 7));
        successionBitmap[offset >> 3] &= (byte)val;
        isChanged = true;
        // Stays true only if every byte is zero, which triggers the shutdown below.
        bool anythingElse = true;
        foreach (byte b in successionBitmap)
            if (b != 0)
            {
                anythingElse = false;
                break;
            }
        if (anythingElse)
        {
            calculateSuccession = false;
            successionBitmap = null;
        }
    }

    public byte[] GetSuccessionBitmap()
    {
        if (!isLoaded) Load();
        return successionBitmap;
    }

    /// <summary>
    /// Seeds each parameter listed by the tile's vegetation with a random value between its min and
    /// max, cast to byte.
    /// </summary>
    public void SetupDefaultParameters(int x, int y)
    {
        if (!isLoaded) Load();
        JXVegetation ver = GetVegetation(x, y);
        foreach (JXVegetation.NewParam np in ver.newParams)
        {
            SetData(np.type, x, y, (byte)(RndRange(np.minRange, np.maxRange)));
        }
    }

    /// <summary>
    /// Builds an unloaded cell from a modus byte, as SetModus reads it.
    /// </summary>
    public static JCellData SetupCell(JScenario scenario, byte modus, int x, int y)
    {
        JCellData cd = new JCellData(scenario, x, y);
        // The modus byte is decoded the same way as in SetModus: any nonzero low nibble means a
        // file exists, and 2 means it lives in the save-game folder.
        cd.hasData = (modus & 0xf) != NOT_EXIST;
        if ((modus & 0xf) == USE_SAVEGAME_LOC)
        {
            cd.dataInSaveGame = true;
        }
        if ((modus & SUCCESSION_MASK) != 0)
        {
            cd.calculateSuccession = true;
        }
        return cd;
    }

    /// <summary>
    /// Removes the building from whichever material group holds it, dropping the group when it is
    /// the last entry.
    /// </summary>
    public void DeleteBuilding(BuildingData building)
    {
        foreach (string key in buildings.Keys)
        {
            List<BuildingData> lbd = buildings[key];
            if (lbd.Contains(building))
            {
                if (lbd.Count <= 1)
                    buildings.Remove(key);
                else
                    lbd.Remove(building);
                // The loop stops right after the change because removing a key while enumerating
                // buildings.Keys would make the next step of the enumerator throw.
                break;
            }
        }
    }

    /// <summary>
    /// Objects registered here are destroyed by RemoveAllObjects together with the cell's own
    /// objects.
    /// </summary>
    public void AddRenderedObject(GameObject go)
    {
        renderedObjects.Add(go);
    }

    /// <summary>
    /// Inverse of GetModus. A NOT_EXIST modus leaves dataInSaveGame as it was, but GetModus ignores
    /// that flag while hasData is false.
    /// </summary>
    public void SetModus(byte modus)
    {
        calculateSuccession = (modus & SUCCESSION_MASK) != 0;
        modus &= 0xf;
        if (modus == NOT_EXIST)
        {
            hasData = false;
        }
        else
        {
            hasData = true;
            dataInSaveGame = (modus == USE_SAVEGAME_LOC);
        }
    }

    /// <summary>
    /// Packs location and succession into one byte; a scenario cell with succession yields 1 | 16 =
    /// 17.
    /// </summary>
    public byte GetModus()
    {
        byte val = NOT_EXIST;
        if (hasData)
            val = dataInSaveGame ? USE_SAVEGAME_LOC : USE_SCENE_LOC;
        if (calculateSuccession)
            val |= SUCCESSION_MASK;
        return val;
    }

    /// <summary>
    /// Sets the cell up as loaded with empty maps sized for 64 × 64 tiles and an all-zero border
    /// grid. It clears isChanged, so an empty cell is not written back unless it is edited.
    /// </summary>
    public void InitNoData()
    {
        int dataLength = CELL_SIZE * CELL_SIZE;
        int heightsLength = (CELL_SIZE + 2) * (CELL_SIZE + 2);
        heights = new float[heightsLength];
        waterHeights = new float[heightsLength];
        adjustedWaterHeights = null;
        successionMap = new byte[dataLength];
        vegetationMap = new byte[dataLength];
        variantMap = new byte[dataLength];
        specialMap = new byte[dataLength];
        data = new Dictionary<EParamTypes, byte[]>();
        isLoaded = true;
        isChanged = false;
        buildings = new Dictionary<string, List<BuildingData>>();
        speciesData = new SpeciesData[scenario.species.Length];
        animalSpeciesData = new SpeciesData[scenario.animalSpecies.Length];
        animals = new List<AnimalData>();
        successionAnimals = new List<AnimalData>();
        targetMaps = null;
    }

    /// <summary>
    /// Reads the cell file as a version number followed by records, each a string tag, an Int32
    /// length and a payload. Records are dispatched by tag and length; for animals, succession
    /// animals and buildings the length is an entry count rather than a byte count.
    /// </summary>
    public void Load()
    {
        // Spin lock: the loop claims isLoading or sleeps 50 ms while another thread holds it, then
        // goes on with its own load.
        while (Interlocked.CompareExchange(ref isLoading, Thread.CurrentThread, null) != null)
        {
            // A thread that finds itself already holding the lock has re-entered Load, for example
            // through an accessor called during loading; waiting would deadlock, so it throws.
            if (isLoading == Thread.CurrentThread)
                throw new Exception("Recursive call of Load for cell " + GetCellName());

            Debug.LogError("Is Loading is true!");
            Thread.Sleep(50);
        }
        try
        {
            if (!hasData)
            {
                InitNoData();
            }
            else
            {
                // Paths are joined without a separator, so saveGamePath and scenarioPath are
                // expected to end with one.
                string name = (dataInSaveGame ? scenario.saveGamePath : scenario.scenarioPath) + GetCellName();
                if (File.Exists(name))
                {
                    // Fresh containers stop records from an earlier load being merged with this
                    // one.
                    data = new Dictionary<EParamTypes, byte[]>();
                    buildings = new Dictionary<string, List<BuildingData>>();
                    speciesData = new SpeciesData[scenario.species.Length];
                    animalSpeciesData = new SpeciesData[scenario.animalSpecies.Length];
                    animals = new List<AnimalData>();
                    successionAnimals = new List<AnimalData>();
                    hasVisibleWater = false;
                    // Reset so that only a "successionbitmap" record in this file turns succession
                    // on.
                    calculateSuccession = false;
                    using FileStream file = new FileStream(name, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(file);
                    // A file written with a different FILE_VERSION is rejected instead of being
                    // misread.
                    if (br.ReadInt64() != JConfig.FILE_VERSION)
                    {
                        throw new Exception("Wrong version for " + GetCellName());
                    }
                    int dataLength = CELL_SIZE * CELL_SIZE;
                    int heightsLength = (CELL_SIZE + 2) * (CELL_SIZE + 2);
                    // PeekChar returns -1 at end of stream, which ends the record loop.
                    while (br.PeekChar() >= 0)
                    {
                        string type = br.ReadString();
                        // For "animals", "successionanimals" and "buildings" this is an entry
                        // count; for all other tags it is the payload size in bytes.
                        int length = br.ReadInt32();
                        if (type == "animals")
                        {
                            for (int i = 0; i < length; i++)
                            {
                                AnimalData ad = new AnimalData(this, (EAnimalTypes)br.ReadByte(), br.ReadByte(), br.ReadByte());
                                animals.Add(ad);
                            }
                        }
                        else if (type == "successionanimals")
                        {
                            for (int i = 0; i < length; i++)
                            {
                                AnimalData ad = new AnimalData(this, (EAnimalTypes)br.ReadByte(), br.ReadByte(), br.ReadByte());
                                successionAnimals.Add(ad);
                            }
                        }
                        else if (type == "buildings")
                        {
                            for (int i = 0; i < length; i++)
                            {
                                BuildingData bd = new BuildingData();
                                string name2 = br.ReadString();
                                bd.building = JElements.GetBuildingWrapper(name2);
                                bd.pos = JIOUtils.ReadVector3(br);
                                bd.rotation = JIOUtils.ReadQuaternion(br);
                                bd.scale = JIOUtils.ReadVector3(br);
                                // Buildings are grouped by material name, as AddBuilding does, so
                                // AddObjects can merge each group.
                                if (buildings.ContainsKey(bd.building.matName))
                                    buildings[bd.building.matName].Add(bd);
                                else
                                {
                                    List<BuildingData> lbd = new List<BuildingData>();
                                    lbd.Add(bd);
                                    buildings.Add(bd.building.matName, lbd);
                                }
                            }
                        }
                        else if (type == "heights" && length == (heightsLength << 2))
                        {
                            // The length check accepts only 66 * 66 floats of four bytes; a record
                            // of the wrong size falls through to the later branches and, if
                            // nothing matches, is skipped as unknown.
                            heights = JIOUtils.ReadFA(br, heightsLength);
                        }
                        else if (type == "water" && length == (heightsLength << 2))
                        {
                            waterHeights = JIOUtils.ReadFA(br, heightsLength);
                        }
                        else if (type == "adjustedwater" && length == (heightsLength << 2))
                        {
                            adjustedWaterHeights = JIOUtils.ReadFA(br, heightsLength);
                        }
                        else if (type == "heightmap" && length == 257 * 257 * 4)
                        {
                            // Stored row by row, [y, x], exactly as SaveIfNeeded writes it.
                            heightMap = new float[257, 257];
                            for (int y = 0; y < 257; y++)
                                for (int x = 0; x < 257; x++)
                                    heightMap[y, x] = br.ReadSingle();
                        }
                        else if (type == "waterheightmap" && length == (65 * 65 * 5))
                        {
                            // Five bytes per corner: a four-byte height followed by a one-byte
                            // visibility flag.
                            waterHeightMap = new float[65, 65];
                            waterVisibleMap = new bool[65, 65];
                            for (int y = 0; y <= 64; y++)
                                for (int x = 0; x <= 64; x++)
                                {
                                    waterHeightMap[y, x] = br.ReadSingle();
                                    waterVisibleMap[y, x] = br.ReadBoolean();
                                }
                            // Reading this record is what marks the cell as having water to draw,
                            // so a file without it keeps hasVisibleWater false until
                            // GenerateHeightmap runs.
                            hasVisibleWater = true;
                        }
                        else if (type == "special" && length == dataLength)
                        {
                            specialMap = br.ReadBytes(dataLength);
                        }
                        else if (type == "succession" && length == dataLength)
                        {
                            successionMap = br.ReadBytes(dataLength);
                        }
                        else if (type == "vegetation" && length == dataLength)
                        {
                            vegetationMap = br.ReadBytes(dataLength);
                        }
                        else if (type == "variant" && length == dataLength)
                        {
                            variantMap = br.ReadBytes(dataLength);
                        }
                        else if (type == "successionbitmap" && length == dataLength / 8)
                        {
                            // One bit per tile, 512 bytes; its presence switches succession on for
                            // this cell.
                            successionBitmap = br.ReadBytes(dataLength / 8);
                            calculateSuccession = true;
                        }
                        else if (type == "speciesbitmap" && length == dataLength / 4 + 8)
                        {
                            SpeciesData sd = new SpeciesData();
                            // The eight extra bytes in the length are the species index and count
                            // written before the bitmap.
                            int idx = br.ReadInt32();
                            sd.count = br.ReadInt32();
                            sd.bitmap = br.ReadBytes(dataLength / 4);
                            // A file may name a species index beyond the scenario's current list;
                            // the array grows to hold it.
                            if (idx >= speciesData.Length)
                                ResizeSpeciesDataArray(idx);
                            speciesData[idx] = sd;
                        }
                        else if (type == "animalspeciesbitmap" && length == dataLength / 2 + 8)
                        {
                            SpeciesData sd = new SpeciesData();
                            int idx = br.ReadInt32();
                            sd.count = br.ReadInt32();
                            sd.bitmap = br.ReadBytes(dataLength / 2);
                            if (idx >= animalSpeciesData.Length)
                                ResizeAnimalSpeciesDataArray(idx);
                            animalSpeciesData[idx] = sd;
                        }
                        else if (type.StartsWith("targetmap") && length == dataLength / 8)
                        {
                            // The text after the nine-character "targetmap" prefix is the slot
                            // number, so "targetmap3" goes to slot 3.
                            int idx = int.Parse(type.Substring(9));
                            if (targetMaps == null) targetMaps = new byte[TARGET_MAP_COUNT][];
                            targetMaps[idx] = br.ReadBytes(dataLength / 8);
                        }
                        else if (type.GetParamType() != EParamTypes.UNDEFINED && length == dataLength)
                        {
                            // Any tag that GetParamType maps to a defined parameter becomes a data
                            // layer. SaveIfNeeded writes these tags with the enum's ToString, so
                            // the names round-trip.
                            data.Add(type.GetParamType(), br.ReadBytes(dataLength));
                        }
                        else
                        {
                            Debug.LogError("Unknown type '" + type + "'");
                            // Unrecognized records are skipped by their stated length, so later
                            // records still parse.
                            br.ReadBytes(length);
                        }
                    }
                    br.Close();
                    file.Close();
                    isLoaded = true;
                    // Counting a fresh load as a render time keeps TryCleanup from releasing the
                    // cell within the next 60 time units.
                    lastRendered = localTime;
                }
                else
                {
                    // A cell marked as having data but lacking a file is loaded as empty rather
                    // than failing.
                    Debug.LogError("No file for cell " + xIndex + ", " + yIndex);
                    InitNoData();
                }
            }
            // Target maps have no meaning without succession, so they are discarded.
            if (!calculateSuccession)
            {
                targetMaps = null;
            }
        }
        finally
        {
            // Runs on success and on exceptions, so a failed load does not leave the lock held.
            isLoading = null;
        }
    }

    public string GetCellName()
    {
        // Indexes are written as two uppercase hex digits; xIndex 10 and yIndex 3 give
        // "cell0A03.dat".
        return "cell" + xIndex.ToString("X2") + yIndex.ToString("X2") + ".dat";
    }

    /// <summary>
    /// Decides whether to write this cell to path and writes every record Load understands. saveAll
    /// on an unloaded cell takes a shortcut that copies the scenario file instead of loading it.
    /// </summary>
    public void SaveIfNeeded(string path, bool needCopying, bool saveAll)
    {
        bool shouldSave = false;
        // Outside game mode, saveAll forces a write of every cell; in game mode only changed or
        // save-game cells are written.
        if (!scenario.IsGameMode)
            shouldSave = saveAll;
        if (isChanged) shouldSave = true;
        // needCopying forces save-game cells to be written, so a copy of the save folder receives
        // them too.
        if (dataInSaveGame && needCopying) shouldSave = true;
        // An unloaded cell cannot have unsaved edits, so its scenario file is copied byte for byte
        // rather than loaded and rewritten.
        if (saveAll && !isLoaded)
        {
            // Copying a file onto itself would delete the source first, so a destination equal to
            // scenarioPath is skipped, compared as full paths without case and without a trailing
            // backslash.
            if (path == scenario.scenarioPath || String.Compare(Path.GetFullPath(path).TrimEnd('\\'), Path.GetFullPath(scenario.scenarioPath).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase) == 0)
            {
                Debug.LogWarning("source dir is same as dest dir skip copy/write for " + GetCellName());
                return;
            }
            string dest = path + Path.DirectorySeparatorChar + GetCellName();
            string source = scenario.scenarioPath + GetCellName();
            if (File.Exists(source))
            {
                Debug.Log("Quick copy '" + source + "' -> '" + dest + "'");
                File.Delete(dest);
                File.Copy(source, dest);
            }
            return;
        }
        if (shouldSave)
        {
            if (!isLoaded) Load();
            // The hi-res map must be current before it is written, or it is rebuilt on the next
            // load from stale data.
            if (isHeightmapChanged || heightMap == null) GenerateHeightmap();
            // In game mode, writing marks the cell as living in the save game, so later loads read
            // the saved copy.
            if (scenario.IsGameMode) dataInSaveGame = true;
            isChanged = false;
            // FileMode.Create truncates any existing file at the destination.
            FileStream file = new FileStream(path + Path.DirectorySeparatorChar + GetCellName(), FileMode.Create);
            BinaryWriter bw = new BinaryWriter(file);
            bw.Write(JConfig.FILE_VERSION);
            // Each record is tag, length, payload, the layout Load parses. The "succession" record
            // appears twice; on load the second read replaces the first.
            bw.Write("heights");
            bw.Write(heights.Length * 4);
            JIOUtils.WriteFA(bw, heights);
            bw.Write("water");
            bw.Write(waterHeights.Length * 4);
            JIOUtils.WriteFA(bw, waterHeights);
            if (adjustedWaterHeights != null)
            {
                bw.Write("adjustedwater");
                bw.Write(adjustedWaterHeights.Length * 4);
                JIOUtils.WriteFA(bw, adjustedWaterHeights);
            }

            bw.Write("succession");
            bw.Write(successionMap.Length);
            bw.Write(successionMap);
            bw.Write("vegetation");
            bw.Write(vegetationMap.Length);
            bw.Write(vegetationMap);
            bw.Write("variant");
            bw.Write(variantMap.Length);
            bw.Write(variantMap);
            bw.Write("succession");
            bw.Write(successionMap.Length);
            bw.Write(successionMap);
            bw.Write("special");
            bw.Write(specialMap.Length);
            bw.Write(specialMap);
            // After the regeneration above, isHeightmapChanged is false, so the map is written
            // whenever it exists.
            if (heightMap != null && !isHeightmapChanged)
            {
                bw.Write("heightmap");
                bw.Write(257 * 257 * 4);
                for (int y = 0; y < 257; y++)
                    for (int x = 0; x < 257; x++)
                        bw.Write(heightMap[y, x]);
            }
            if (hasVisibleWater && waterHeightMap != null)
            {
                bw.Write("waterheightmap");
                bw.Write(65 * 65 * 5);
                for (int y = 0; y <= 64; y++)
                    for (int x = 0; x <= 64; x++)
                    {
                        bw.Write(waterHeightMap[y, x]);
                        bw.Write(waterVisibleMap[y, x]);
                    }
            }
            // An all-zero bitmap is dropped and succession is turned off, which also keeps target
            // maps out of the file because they are written only inside this block.
            if (successionBitmap != null)
            {
                calculateSuccession = false;
                foreach (byte bcheck in successionBitmap)
                    if (bcheck != 0)
                    { calculateSuccession = true; break; }
                if (calculateSuccession)
                {
                    bw.Write("successionbitmap");
                    bw.Write(successionBitmap.Length);
                    bw.Write(successionBitmap);
                }
                else
                {
                    successionBitmap = null;
                }
                if (targetMaps != null)
                {
                    for (int i = 0; i < TARGET_MAP_COUNT; i++)
                    {
                        if (targetMaps[i] != null)
                        {
                            bw.Write("targetmap" + i);
                            bw.Write(targetMaps[i].Length);
                            bw.Write(targetMaps[i]);
                        }
                    }
                }
            }
            // Species entries are saved with their index, so gaps in the array are kept.
            for (int i = 0; i < speciesData.Length; i++)
            {
                SpeciesData sd = speciesData[i];
                if (sd != null)
                {
                    bw.Write("speciesbitmap");
                    bw.Write(sd.bitmap.Length + 8);
                    bw.Write(i);
                    bw.Write(sd.count);
                    bw.Write(sd.bitmap);
                }
            }
            for (int i = 0; i < animalSpeciesData.Length; i++)
            {
                SpeciesData sd = animalSpeciesData[i];
                if (sd != null)
                {
                    bw.Write("animalspeciesbitmap");
                    bw.Write(sd.bitmap.Length + 8);
                    bw.Write(i);
                    bw.Write(sd.count);
                    bw.Write(sd.bitmap);
                }
            }
            if (data != null)
                foreach (KeyValuePair<EParamTypes, byte[]> kvp in data)
                {
                    // The parameter name is the tag, which Load maps back with GetParamType.
                    bw.Write(kvp.Key.ToString());
                    bw.Write(kvp.Value.Length);
                    bw.Write(kvp.Value);
                }
            // The buildings record length is the total number of buildings over all material
            // groups, matching the count loop in Load.
            int bcount = 0;
            foreach (KeyValuePair<string, List<BuildingData>> kvp in buildings)
                bcount += kvp.Value.Count;
            if (bcount > 0)
            {
                bw.Write("buildings");
                bw.Write(bcount);
                foreach (KeyValuePair<string, List<BuildingData>> kvp in buildings)
                    foreach (BuildingData bd in kvp.Value)
                    {
                        // Only the building name is stored; Load looks the wrapper up again with
                        // GetBuildingWrapper.
                        bw.Write(bd.building.name);
                        JIOUtils.WriteVector3(bw, bd.pos);
                        JIOUtils.WriteQuaternion(bw, bd.rotation);
                        JIOUtils.WriteVector3(bw, bd.scale);
                    }
            }
            if (animals.Count > 0)
            {
                bw.Write("animals");
                bw.Write(animals.Count);
                foreach (AnimalData ad in animals)
                {
                    bw.Write((byte)ad.t);
                    bw.Write((byte)ad.x);
                    bw.Write((byte)ad.y);
                }
            }
            if (successionAnimals.Count > 0)
            {
                bw.Write("successionanimals");
                bw.Write(successionAnimals.Count);
                foreach (AnimalData ad in successionAnimals)
                {
                    bw.Write((byte)ad.t);
                    bw.Write((byte)ad.x);
                    bw.Write((byte)ad.y);
                }
            }
            bw.Close();
            file.Close();
            // After a write the cell has a file, so GetModus reports it as existing.
            hasData = true;
            lastRendered = localTime;
        }
    }

    /// <summary>
    /// Frees the loaded arrays only if nothing is unsaved; isLoaded becomes false so the next
    /// accessor reloads from file. Buildings, animals and species data are left in place and
    /// replaced by the next Load.
    /// </summary>
    public void TryRelease()
    {
        if (!isChanged)
        {
            data = null;
            hiResWaterHeightMap = null;
            heightMap = null;
            heights = null;
            waterHeights = null;
            waterHeightMap = null;
            adjustedWaterHeights = null;
            waterVisibleMap = null;
            successionMap = null;
            vegetationMap = null;
            variantMap = null;
            specialMap = null;
            successionMap = null;
            waterVisibleMap = null;
            targetMaps = null;
            isLoaded = false;
        }
    }

    public float getHiResHeight(int hx, int hy)
    {
        if (!isLoaded) Load();
        // Regenerates first if heights changed since the last build.
        if (heightMap == null || isHeightmapChanged) GenerateHeightmap();
        return heightMap[hy, hx];
    }

    public float GetHeight(int x, int y)
    {
        if (!isLoaded) Load();
        // The + 1 offsets skip the border row and column; tile (0, 0) sits at index 67.
        return heights[x + 1 + ((y + 1) * 66)];
    }

    public float GetWaterHeight(int x, int y)
    {
        if (!isLoaded) Load();
        return waterHeights[x + 1 + ((y + 1) * 66)];
    }

    /// <summary>
    /// Falls back to the plain water height while no adjusted copy exists.
    /// </summary>
    public float GetAdjustedWaterHeight(int x, int y)
    {
        if (!isLoaded) Load();
        if (adjustedWaterHeights != null)
            return adjustedWaterHeights[x + 1 + ((y + 1) * 66)];
        return waterHeights[x + 1 + ((y + 1) * 66)];
    }

    public int GetSuccessionIndex(int x, int y)
    {
        if (!isLoaded) Load();
        // x + (y << 6) is the same row-major offset as (y << 6) | x for x in 0..63.
        int offset = x + (y << CELL_SIZE2EXP);
        return successionMap[offset];
    }

    public int GetVegetationIndex(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        return vegetationMap[offset];
    }

    public int GetTileIndex(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        return variantMap[offset];
    }

    public JXSuccession GetSuccession(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        int suc = successionMap[offset];
        // The stored succession byte is an index into scenario.successions; GetVegetation and
        // GetVegetationTile index further with the vegetation and variant bytes.
        return scenario.successions[suc];
    }

    public JXVegetation GetVegetation(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        int suc = successionMap[offset];
        int veg = vegetationMap[offset];
        return scenario.successions[suc].vegetation[veg];
    }

    public JXVegetation GetVegetation(int x, int y, out int variantIndex)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        int suc = successionMap[offset];
        int veg = vegetationMap[offset];
        variantIndex = variantMap[offset];
        return scenario.successions[suc].vegetation[veg];
    }

    public JXTerrainTile GetVegetationTile(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        int suc = successionMap[offset];
        int veg = vegetationMap[offset];
        int var = variantMap[offset];
        return scenario.successions[suc].vegetation[veg].tiles[var];
    }

    /// <summary>
    /// Parameter types numbered 80 and above are computed from other layers by GetCombinedData
    /// instead of being stored.
    /// </summary>
    public byte GetData(EParamTypes t, int x, int y)
    {
        if (!isLoaded) Load();
        if ((int)t >= 80)
            return GetCombinedData(t, x, y);
        if (!data.ContainsKey(t))
            return 0;
        int offset = x + (y << CELL_SIZE2EXP);
        return data[t][offset];
    }

    /// <summary>
    /// Value is offset plus the sum of multiplier times parameter, truncated and clamped to 0..255.
    /// For example offset 10 with multipliers 0.5 and 2 on values 100 and 20 gives 10 + 50 + 40 =
    /// 100. Parameters are read through GetData, so a combined type may refer to another combined
    /// type.
    /// </summary>
    public byte GetCombinedData(EParamTypes t, int x, int y)
    {
        if (!scenario.combinedData.ContainsKey(t))
            return 0;
        JScenario.CombinedData cd = scenario.combinedData[t];
        float val = cd.offset;
        for (int i = 0; i < cd.parameters.Length; i++)
        {
            int val2 = GetData(cd.parameters[i], x, y);
            val += cd.multipliers[i] * val2;
        }
        int cval = Mathf.Clamp((int)val, 0, 255);
        return (byte)cval;
    }

    /// <summary>
    /// Keeps only the bits set in mask on every tile; ClearSpecialWithMask(0xF8) would zero the
    /// three low bits everywhere.
    /// </summary>
    public void ClearSpecialWithMask(int mask)
    {
        if (!isLoaded) Load();
        for (int i = (CELL_SIZE * CELL_SIZE) - 1; i >= 0; i--)
            specialMap[i] &= (byte)mask;
        isChanged = true;
    }

    public byte GetSpecial(int x, int y)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        return specialMap[offset];
    }

    /// <summary>
    /// Any height edit makes the hi-res map and the tiles stale. Edge tiles are also copied into
    /// the neighbours' border rings so both sides interpolate the same seam.
    /// </summary>
    public void SetHeight(int x, int y, float v)
    {
        if (!isLoaded) Load();
        heights[x + 1 + ((y + 1) * 66)] = v;
        isChanged = true;
        isHeightmapChanged = true;
        areTilesChanged = true;
        // Tiles in row or column 0 or 63 are mirrored in a neighbour's border.
        if (x == 0 || y == 0 || x == CELL_SIZE - 1 || y == CELL_SIZE - 1)
            HandleBorders(x, y, v, EHandleSpecial.heights);
    }

    public void SetWaterHeight(int x, int y, float v)
    {
        if (!isLoaded) Load();
        waterHeights[x + 1 + ((y + 1) * 66)] = v;
        if (x == 0 || y == 0 || x == CELL_SIZE - 1 || y == CELL_SIZE - 1)
            HandleBorders(x, y, v, EHandleSpecial.waterHeights);
        isChanged = true;
        isHeightmapChanged = true;
    }

    /// <summary>
    /// An adjusted copy is created only when the new value differs from the plain water height, so
    /// cells without adjustments keep adjustedWaterHeights null.
    /// </summary>
    public void SetAdjustedWaterHeight(int x, int y, float v)
    {
        if (!isLoaded) Load();
        if (adjustedWaterHeights == null)
        {
            if (v == GetWaterHeight(x, y)) return;
            MakeAdjustedWaterHeights();
        }
        adjustedWaterHeights[x + 1 + ((y + 1) * 66)] = v;
        if (x == 0 || y == 0 || x == CELL_SIZE - 1 || y == CELL_SIZE - 1)
            HandleBorders(x, y, v, EHandleSpecial.adjustedWaterHeights);
        isChanged = true;
        isHeightmapChanged = true;
    }

    /// <summary>
    /// Starts the adjusted grid as a full copy of the water grid, border included, so unadjusted
    /// tiles keep their plain value.
    /// </summary>
    public void MakeAdjustedWaterHeights()
    {
        if (adjustedWaterHeights != null) return;
        adjustedWaterHeights = new float[waterHeights.Length];
        waterHeights.CopyTo(adjustedWaterHeights, 0);
    }

    /// <summary>
    /// A negative variant picks a tile automatically. With one tile it uses 0, with two it uses 1,
    /// otherwise a random index from 1 to len - 1, so variant 0 is chosen only when asked for or
    /// when it is the only tile.
    /// </summary>
    public void SetVegetation(int x, int y, JXVegetation vegetation, int variant)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        successionMap[offset] = (byte)vegetation.succession.index;
        vegetationMap[offset] = (byte)vegetation.index;
        if (variant < 0)
        {
            int len = vegetation.tiles.Length;
            if (len == 1)
                variant = 0;
            else if (len == 2)
                variant = 1;
            else
                variant = RndRange(1, len);
        }
        variantMap[offset] = (byte)(variant);
        isChanged = true;
        areTilesChanged = true;
    }

    public void SetVegetation(int x, int y, JXTerrainTile tile)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        successionMap[offset] = (byte)tile.vegetation.succession.index;
        vegetationMap[offset] = (byte)tile.vegetation.index;
        variantMap[offset] = (byte)tile.index;
        isChanged = true;
        areTilesChanged = true;
    }

    /// <summary>
    /// Writing zero into a missing layer is dropped, because a missing layer already reads as zero.
    /// </summary>
    public void SetData(EParamTypes t, int x, int y, byte v)
    {
        if (!isLoaded) Load();
        if (!data.ContainsKey(t))
        {
            if (v == 0) return;
            data.Add(t, new byte[CELL_SIZE * CELL_SIZE]);
        }
        int offset = x + (y << CELL_SIZE2EXP);
        byte[] dat = data[t];
        if (dat[offset] != v)
        {
            dat[offset] = v;
            isChanged = true;
        }
    }

    public void SetSpecial(int x, int y, byte v)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        specialMap[offset] = v;
        isChanged = true;
    }

    /// <summary>
    /// Replaces only the bits in mask. The low three bits (mask 0x7) hold the depth MakeSloot
    /// carves, so changing them marks the heightmap stale.
    /// </summary>
    public void SetSpecial(int x, int y, byte v, byte mask)
    {
        if (!isLoaded) Load();
        int offset = x + (y << CELL_SIZE2EXP);
        int oldv = specialMap[offset];
        int newv = (oldv & ~mask) | (v & mask);
        if (newv != oldv)
        {
            specialMap[offset] = (byte)newv;
            isChanged = true;
            if (mask == 0x7)
                isHeightmapChanged = true;
        }
    }

    /// <summary>
    /// Copies a changed edge value into every adjacent cell that shares it: one neighbour for an
    /// edge tile and three for a corner tile, limited to the scenario grid.
    /// </summary>
    private void HandleBorders(int x, int y, float v, EHandleSpecial special)
    {
        JTerrainData d = scenario.data;
        // A neighbour exists on a side only if the tile is on that edge and the cell is not on the
        // grid boundary.
        int minx = x == 0 && xIndex > 0 ? xIndex - 1 : xIndex;
        int maxx = x == CELL_SIZE - 1 && xIndex < (d.cWidth - 1) ? xIndex + 1 : xIndex;
        int miny = y == 0 && yIndex > 0 ? yIndex - 1 : yIndex;
        int maxy = y == CELL_SIZE - 1 && yIndex < (d.cHeight - 1) ? yIndex + 1 : yIndex;
        for (int cy = miny; cy <= maxy; cy++)
            for (int cx = minx; cx <= maxx; cx++)
                if (cx == xIndex && cy == yIndex) continue;
                else
                {
                    // A neighbour to the left stores the value in its right border column 65, one
                    // to the right in its left border column 0, and a cell in the same column uses
                    // x + 1. For x = 0 in cell column 2, cell 1 receives it at column 65, same
                    // row.
                    int bbx = (cx < xIndex) ? 65 : ((cx > xIndex) ? 0 : x + 1);
                    int bby = (cy < yIndex) ? 65 : ((cy > yIndex) ? 0 : y + 1);
                    JCellData cd = d.cells[cy * d.cWidth + cx];
                    // Neighbours are loaded on demand, which can happen while this cell's own Load
                    // is finished but never while it is running.
                    if (!cd.isLoaded)
                        cd.Load();
                    int offset = bbx + (bby * 66);
                    switch (special)
                    {
                        case EHandleSpecial.heights:
                            cd.heights[offset] = v;
                            cd.isHeightmapChanged = true;
                            break;
                        case EHandleSpecial.waterHeights:
                            cd.waterHeights[offset] = v;
                            cd.isHeightmapChanged = true;
                            break;
                        case EHandleSpecial.adjustedWaterHeights:
                            if (cd.adjustedWaterHeights == null)
                                cd.MakeAdjustedWaterHeights();
                            cd.adjustedWaterHeights[offset] = v;
                            cd.isHeightmapChanged = true;
                            break;
                    }
                    // The neighbour is marked changed so its border copy is saved and it is not
                    // released before then.
                    cd.isChanged = true;
                }
    }

    /// <summary>
    /// First a 3 × 3 block of border-grid heights around the tile, top row first, since x + cx over
    /// 0..2 spans tiles x - 1 to x + 1; then the tile's 4 × 4 hi-res samples, also top row first.
    /// </summary>
    public string GetDebugHeight(int x, int y)
    {
        if (!isLoaded) Load();
        string res = string.Empty;
        for (int cy = 2; cy >= 0; cy--)
        {
            for (int cx = 0; cx <= 2; cx++)
                res += " " + heights[x + cx + 66 * (y + cy)].ToString("00.00");
            res += "\n";
        }
        for (int hy = 3; hy >= 0; hy--)
        {
            for (int hx = 0; hx <= 3; hx++)
                res += " " + heightMap[(y << 2) + hy, (x << 2) + hx].ToString("00.00");
            res += "\n";
        }
        return res;
    }

    /// <summary>
    /// Returns the hi-res sample at a tile corner; x and y may run to 64.
    /// </summary>
    public float GetCornerHeight(int x, int y)
    {
        if (!isLoaded) Load();
        if (isHeightmapChanged || heightMap == null) GenerateHeightmap();
        return heightMap[(y << 2), (x << 2)];
    }

    /// <summary>
    /// Sets the low bits to 3 and the tile to variant 0 of its current vegetation.
    /// </summary>
    private void DoGravenSloot(int x, int y)
    {
        SetSpecial(x, y, (byte)3, (byte)0x7);
        JXVegetation oldv = GetVegetation(x, y);
        SetVegetation(x, y, oldv, 0);
    }

    /// <summary>
    /// Clears the low bits and, when the vegetation has more than one tile, picks a random variant
    /// from 1 upward.
    /// </summary>
    private void DoDempenSloot(int x, int y)
    {
        SetSpecial(x, y, (byte)0, (byte)0x7);
        JXVegetation oldv = GetVegetation(x, y);
        int len = oldv.tiles.Length;
        if (len > 1)
            SetVegetation(x, y, oldv, RndRange(1, len));
    }

    private void DoVerdiepenSloot(int x, int y)
    {
        // The depth kept in the low three bits is raised one step at a time, capped at 7 because
        // three bits hold no more.
        int oldValue = GetSpecial(x, y) & 0x7;
        if (oldValue == 0)
        {
            // was een kanaal (ofwel een onbegaanbaar gebied), dus vervang de bodem door water
            JXVegetation v = GetVegetation(x, y);
            SetVegetation(x, y, v, 0); // water
        }
        if (oldValue < 7)
        {
            SetSpecial(x, y, (byte)(oldValue + 1), (byte)0x7);
        }
    }

    private void DoVerontdiepenSloot(int x, int y)
    {
        int oldValue = GetSpecial(x, y) & 0x7;
        // At depth 0 nothing changes. Going from 1 to 0 also resets the tile to variant 0 before
        // the depth drops.
        if (oldValue > 0)
        {
            if (oldValue == 1)
            {
                // veranderd van water naar land; voeg toe als begaanbaar gebied
                JXVegetation v = GetVegetation(x, y);
                SetVegetation(x, y, v, 0);
            }
            SetSpecial(x, y, (byte)(oldValue - 1), (byte)0x7);
        }
    }

    /// <summary>
    /// Applies one action to a tile. The switch decides whether the action counts as a move and
    /// runs the ditch actions. The first vegetation step that matches the action, passes its random
    /// chance and meets all parameter conditions then changes the tile. Returns the move flag
    /// whether or not a step applied.
    /// </summary>
    public bool CalculateSuccession(int x, int y, EActionTypes action)
    {
        if (!isLoaded) Load();
        // Actions not listed leave move false but can still trigger steps below.
        bool move = false;
        switch (action)
        {
            case EActionTypes.PlaggenDreggen:
            case EActionTypes.AfgravenPN:
            case EActionTypes.Bemesten:
            case EActionTypes.Uitmijnen:
            case EActionTypes.Kappen:
            case EActionTypes.Aanplanten:
            case EActionTypes.Branden:
            case EActionTypes.OpenenKroonlaag:
            case EActionTypes.PadenAfsluiten:
            case EActionTypes.PadenBetreden:
                move = true;
                break;
            case EActionTypes.GravenSloot:
                move = true;
                DoGravenSloot(x, y);
                break;
            case EActionTypes.DempenSloot:
                move = true;
                DoDempenSloot(x, y);
                break;
            case EActionTypes.VerdiepenSloot:
                move = true;
                DoVerdiepenSloot(x, y);
                break;
            case EActionTypes.VerontdiepenSloot:
                move = true;
                DoVerontdiepenSloot(x, y);
                break;
        }
        // Vegetation is read after the ditch actions, so steps see any variant they set.
        int variantIndex;
        JXVegetation vegetation = GetVegetation(x, y, out variantIndex);
        // Each step draws a fresh RndValue in [0, 1), so a chance of 0.3 succeeds about 30 percent
        // of the time.
        foreach (JXVegetation.Step s in vegetation.steps)
            if (s.action == action && s.chance >= RndValue())
            {
                bool applies = true;
                foreach (JXVegetation.ParamCondition pc in s.conditions)
                {
                    byte v = GetData(pc.type, x, y);
                    // Conditions are inclusive ranges; one value outside ends the check for this
                    // step.
                    if (v < pc.minRange || v > pc.maxRange)
                    {
                        applies = false;
                        break;
                    }
                }
                if (applies)
                {
                    isChanged = true;
                    areTilesChanged = true;
                    // s.newVegetation indexes vegetation within the same succession.
                    JXVegetation v = vegetation.succession.vegetation[s.newVegetation];
                    if (vegetation.index != s.newVegetation)
                    {
                        // A tile on variant 0 keeps variant 0; any other tile gets a random index
                        // from 1 up to the new tile count minus one.
                        if (variantIndex != 0)
                            variantIndex = RndRange(1, v.tiles.Length);
                        SetVegetation(x, y, v, variantIndex);
                        foreach (JXVegetation.NewParam np in v.newParams)
                        {
                            // The + 1 makes maxRange reachable, since the integer RndRange
                            // excludes its upper bound.
                            byte val = (byte)RndRange(np.minRange, np.maxRange + 1);
                            SetData(np.type, x, y, val);
                        }
                        foreach (JXVegetation.ParamChange pc in v.changes)
                        {
                            if (pc.action == action && pc.chance >= RndValue())
                                foreach (JXVegetation.ParamDelta pd in pc.deltas)
                                {
                                    // Deltas are applied only on a transition and only for changes
                                    // whose action matches and whose own chance succeeds; results
                                    // are clamped into the delta's range.
                                    int val = Mathf.Clamp(GetData(pd.type, x, y) + pd.delta, pd.minRange, pd.maxRange);
                                    SetData(pd.type, x, y, (byte)val);
                                }
                        }
                        NormalizeSoilParams(x, y);
                    }
                    // The top two bits of the special byte are set to 0xC0 for stable vegetation
                    // or 0x40 otherwise; the low bits are kept.
                    SetSpecial(x, y, (byte)(v.isStable ? 0xc0 : 0x40), 0xc0);
                    return move;
                }
            }


        return move;
    }

    /// <summary>
    /// Rescales the four soil fractions so they sum to 255. Example: Zand 100, Klei 100, Silt 50,
    /// Veen 0 sum to 250; the factor 1.02 gives Klei 102, Silt 51, Veen 0, and Zand takes the rest,
    /// 255 - 153 = 102, which absorbs rounding.
    /// </summary>
    public void NormalizeSoilParams(int x, int y)
    {
        int zand = GetData(EParamTypes.Zand, x, y);
        int klei = GetData(EParamTypes.Klei, x, y);
        int silt = GetData(EParamTypes.Silt, x, y);
        int veen = GetData(EParamTypes.Veen, x, y);
        int som = zand + klei + silt + veen;
        if (som != 0xff)
        {
            // A tile with no soil data becomes all Zand, but only when the cell has a succession
            // bitmap.
            if (som == 0)
            {
                if (successionBitmap == null) return;
                SetData(EParamTypes.Zand, x, y, 0xff);
                return;
            }
            float factor = (float)0xff / (float)som;
            klei = (int)(factor * klei);
            silt = (int)(factor * silt);
            veen = (int)(factor * veen);
            zand = 0xff - klei - silt - veen;
            SetData(EParamTypes.Zand, x, y, (byte)zand);
            SetData(EParamTypes.Klei, x, y, (byte)klei);
            SetData(EParamTypes.Silt, x, y, (byte)silt);
            SetData(EParamTypes.Veen, x, y, (byte)veen);
        }
    }

    /// <summary>
    /// Adds a building to its material group and returns the record, which DeleteBuilding takes
    /// back later.
    /// </summary>
    public BuildingData AddBuilding(Vector3 pos, Quaternion rot, Vector3 scale, JElements.BuildingWrapper building)
    {
        if (!isLoaded) Load();
        BuildingData bd = new BuildingData();
        bd.building = building;
        bd.pos = pos;
        bd.rotation = rot;
        bd.scale = scale;
        if (buildings.ContainsKey(building.matName))
            buildings[building.matName].Add(bd);
        else
        {
            List<BuildingData> lbd = new List<BuildingData>();
            lbd.Add(bd);
            buildings.Add(building.matName, lbd);
        }
        return bd;
    }

    /// <summary>
    /// renderObjects holds the scattered object transforms per prefab until AddObjects spawns them.
    /// renderedObjects holds every spawned GameObject and is null while nothing is shown.
    /// </summary>
    private Dictionary<JElements.PrefabWrapper, List<GOData>> renderObjects;
    private List<GameObject> renderedObjects;


    /// <summary>
    /// Lowers the centre sample of a tile by depth * 0.2 + 1.5, then lowers the samples leading
    /// toward each neighbour that also has a depth. Neighbours are read through scenario-wide
    /// coordinates, so ditches join across cell edges.
    /// </summary>
    private void MakeSloot(JTerrainData data, int x, int y, int sloot)
    {
        int bx = x << 2, by = y << 2;
        heightMap[by + 2, bx + 2] -= sloot * slootDelta + slootOffset;
        // From here x and y are global tile coordinates, which data.GetSpecial expects; bx and by
        // still address this cell's heightmap.
        x += xIndex << CELL_SIZE2EXP;
        y += yIndex << CELL_SIZE2EXP;
        // The left side lowers samples 0 and 1 of the centre row, while the right side lowers only
        // sample 3, because sample 4 belongs to the next tile, which lowers it as its own sample
        // 0.
        int w = data.GetSpecial(x - 1, y) & 0x7;
        if (w != 0)
        {
            heightMap[by + 2, bx + 0] -= w * slootDelta + slootOffset;
            heightMap[by + 2, bx + 1] -= w * slootDelta + slootOffset;
        }
        w = data.GetSpecial(x + 1, y) & 0x7;
        if (w != 0)
        {
            heightMap[by + 2, bx + 3] -= w * slootDelta + slootOffset;
        }
        w = data.GetSpecial(x, y - 1) & 0x7;
        if (w != 0)
        {
            heightMap[by + 0, bx + 2] -= w * slootDelta + slootOffset;
            heightMap[by + 1, bx + 2] -= w * slootDelta + slootOffset;
        }
        w = data.GetSpecial(x, y + 1) & 0x7;
        if (w != 0)
        {
            heightMap[by + 3, bx + 2] -= w * slootDelta + slootOffset;
        }
    }

    /// <summary>
    /// Interpolation weights for the four hi-res samples inside a tile span: 7/8, 5/8, 3/8, 1/8 for
    /// the lower grid point, and the reverse for the upper one.
    /// </summary>
    private static float[] weightsT = new float[] { 7f / 8f, 5.0f / 8, 3.0f / 8, 1.0f / 8 };
    private static float[] weightsRT = new float[] { 1f / 8, 3f / 8, 5f / 8, 7f / 8 };

    /// <summary>
    /// Builds a 257 × 257 water surface by the same interpolation as GenerateHeightmap, but never
    /// lets it dip below terrain. heightMap must already exist.
    /// </summary>
    public void GenerateHRWaterHeightmap()
    {
        if (waterHeights == null || !hasVisibleWater)
        {
            hiResWaterHeightMap = null;
            return;
        }
        if (hiResWaterHeightMap == null)
            hiResWaterHeightMap = new float[HM_SIZE, HM_SIZE];
        // Same loop as GenerateHeightmap, reading waterHeights instead of heights.
        for (int ny = 0; ny < HM_SIZE; ny++)
        {
            int descY = ny % 4;
            for (int nx = 0; nx < HM_SIZE; nx++)
            {
                int descX = nx % 4;
                int readX = nx >> 2;
                int readY = ny >> 2;
                float corner1 = waterHeights[readX + 66 * readY];
                float corner2 = waterHeights[readX + 66 * (readY + 1)];
                float corner3 = waterHeights[readX + 1 + 66 * readY];
                float corner4 = waterHeights[readX + 1 + 66 * (readY + 1)];
                float v = corner1 * weightsT[descX] * weightsT[descY]
                        + corner2 * weightsT[descX] * weightsRT[descY]
                        + corner3 * weightsRT[descX] * weightsT[descY]
                        + corner4 * weightsRT[descX] * weightsRT[descY];
                float vh = heightMap[ny, nx];
                // Taking the larger of water and terrain keeps water-height tile layers lying on
                // the ground where water is below it.
                hiResWaterHeightMap[ny, nx] = (v > vh) ? v : vh;
            }
        }
    }

    /// <summary>
    /// Rebuilds the hi-res terrain from the bordered height grid, then the 65 × 65 water corners
    /// and their visibility, and then carves ditches into the terrain. Water visibility is tested
    /// against the terrain before carving.
    /// </summary>
    public void GenerateHeightmap()
    {
        // The field is cleared up front and set again only at the end, so a grid from an earlier
        // build is not kept if no water is visible.
        this.waterHeightMap = null;
        if (!isLoaded) Load();
        if (heightMap == null)
            heightMap = new float[HM_SIZE, HM_SIZE];
        for (int ny = 0; ny < HM_SIZE; ny++)
        {
            int descY = ny % 4;
            for (int nx = 0; nx < HM_SIZE; nx++)
            {
                int descX = nx % 4;
                // Sample nx reads grid points nx >> 2 and one beyond, weighted by nx % 4; nx = 5
                // uses points 1 and 2 with weights 5/8 and 3/8 on each axis, which this bilinear
                // product combines with the y weights.
                int readX = nx >> 2;
                int readY = ny >> 2;
                float corner1 = heights[readX + 66 * readY];
                float corner2 = heights[readX + 66 * (readY + 1)];
                float corner3 = heights[readX + 1 + 66 * readY];
                float corner4 = heights[readX + 1 + 66 * (readY + 1)];
                float v = corner1 * weightsT[descX] * weightsT[descY]
                        + corner2 * weightsT[descX] * weightsRT[descY]
                        + corner3 * weightsRT[descX] * weightsT[descY]
                        + corner4 * weightsRT[descX] * weightsRT[descY];
                heightMap[ny, nx] = v;
            }
        }
        int len = (CELL_SIZE + 1);
        // The local array shadows the field: adjusted heights are used when present, otherwise
        // plain water heights.
        float[] waterHeights = adjustedWaterHeights ?? this.waterHeights;
        float[,] waterHeightMap = new float[len, len];
        bool[,] waterVisibleMap = new bool[len, len];
        // A counter, despite the bool-like name; only whether it stays zero matters.
        int isVisible = 0;
        for (int cy = 0; cy < len; cy++)
        {
            for (int cx = 0; cx < len; cx++)
            {
                // maximum leads to water higher then the terrain, average is better
                float v = (waterHeights[cx + (cy * 66)] + waterHeights[cx + (cy * 66) + 1] + waterHeights[cx + ((cy + 1) * 66)] + waterHeights[cx + ((cy + 1) * 66) + 1]) * .25f;
                // Each corner takes the average of the four tiles that meet at it, read from the
                // bordered grid so edge corners include the neighbours' tiles.
                waterHeightMap[cy, cx] = v;
                // Water shows at a corner only where its level is above the terrain sample at that
                // corner.
                if (v > heightMap[(cy << 2), (cx << 2)])
                {
                    waterVisibleMap[cy, cx] = true;
                    isVisible++;
                }
                else
                    waterVisibleMap[cy, cx] = false;
            }
        }
        JTerrainData d = scenario.data;
        int bi = 0;
        for (int cy = 0; cy < CELL_SIZE; cy++)
        {
            for (int cx = 0; cx < CELL_SIZE; cx++)
            {
                // A nonzero depth in the low three bits makes the tile a ditch: the terrain is
                // carved and all four of its corners show water.
                if ((specialMap[bi] & 0x7) != 0)
                {
                    MakeSloot(d, cx, cy, specialMap[bi] & 0x7);
                    waterVisibleMap[cy, cx] = true;
                    waterVisibleMap[cy, cx + 1] = true;
                    waterVisibleMap[cy + 1, cx] = true;
                    waterVisibleMap[cy + 1, cx + 1] = true;
                    isVisible += 4;
                }
                bi++;
            }
        }
        // Cells without any visible water keep no water grids, and MakeWaterMesh then returns
        // null.
        if (isVisible == 0)
        {
            hasVisibleWater = false;
            this.waterVisibleMap = null;
            this.waterHeightMap = null;
        }
        else
        {
            hasVisibleWater = true;
            this.waterHeightMap = waterHeightMap;
            this.waterVisibleMap = waterVisibleMap;
        }
        isHeightmapChanged = false;
    }

    /// <summary>
    /// Builds two triangles per tile over the water corners, with the diagonal direction flipping
    /// as sw toggles. Vertices are shared between triangles, and coordinates are in tile units with
    /// the water level as y.
    /// </summary>
    public Mesh MakeWaterMesh()
    {
        if (!hasVisibleWater)
            return null;
        int offset = 0;
        bool sw = true;
        // Holds vertex index + 1 for each corner, so 0 means the vertex has not been created yet.
        int[,] x = new int[65, 65];
        List<Vector3> points = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> indices = new List<int>();
        for (int cy = 0; cy < CELL_SIZE; cy++)
        {
            for (int cx = 0; cx < CELL_SIZE; cx++)
            {
                // sw selects which diagonal splits the tile; the first triangle uses corner (cx +
                // 1, yo).
                int yo = sw ? cy + 1 : cy;
                // cx, yo
                if (waterVisibleMap[yo, cx + 1] || waterVisibleMap[cy, cx] || waterVisibleMap[cy + 1, cx])
                {
                    // The first use of a corner creates its vertex and uv and records offset + 1;
                    // later uses reuse the stored index.
                    if (x[yo, cx + 1] == 0)
                    {
                        indices.Add(offset++);
                        x[yo, cx + 1] = offset;
                        points.Add(new Vector3(cx + 1, waterHeightMap[yo, cx + 1], yo));
                        uvs.Add(new Vector2(yo, cx + 1));
                    }
                    else
                        indices.Add(x[yo, cx + 1] - 1);
                    if (x[cy, cx] == 0)
                    {
                        indices.Add(offset++);
                        x[cy, cx] = offset;
                        points.Add(new Vector3(cx, waterHeightMap[cy, cx], cy));
                        uvs.Add(new Vector2(cy, cx));
                    }
                    else
                        indices.Add(x[cy, cx] - 1);
                    if (x[cy + 1, cx] == 0)
                    {
                        indices.Add(offset++);
                        x[cy + 1, cx] = offset;
                        points.Add(new Vector3(cx, waterHeightMap[cy + 1, cx], cy + 1));
                        uvs.Add(new Vector2(cy + 1, cx));
                    }
                    else
                        indices.Add(x[cy + 1, cx] - 1);
                }
                // The second triangle uses the opposite choice of row for the corner at cx,
                // completing the quad.
                yo = sw ? cy : cy + 1;
                // cx + 1, yo
                if (waterVisibleMap[yo, cx] || waterVisibleMap[cy, cx + 1] || waterVisibleMap[cy + 1, cx + 1])
                {
                    if (x[yo, cx] == 0)
                    {
                        indices.Add(offset++);
                        x[yo, cx] = offset;
                        points.Add(new Vector3(cx, waterHeightMap[yo, cx], yo));
                        uvs.Add(new Vector2(yo, cx));
                    }
                    else
                        indices.Add(x[yo, cx] - 1);
                    if (x[cy + 1, cx + 1] == 0)
                    {
                        indices.Add(offset++);
                        x[cy + 1, cx + 1] = offset;
                        points.Add(new Vector3(cx + 1, waterHeightMap[cy + 1, cx + 1], cy + 1));
                        uvs.Add(new Vector2(cy + 1, cx + 1));
                    }
                    else
                        indices.Add(x[cy + 1, cx + 1] - 1);
                    if (x[cy, cx + 1] == 0)
                    {
                        indices.Add(offset++);
                        x[cy, cx + 1] = offset;
                        points.Add(new Vector3(cx + 1, waterHeightMap[cy, cx + 1], cy));
                        uvs.Add(new Vector2(cy, cx + 1));
                    }
                    else
                        indices.Add(x[cy, cx + 1] - 1);
                    // sw flips only after a second triangle is emitted, so the diagonal alternates
                    // across drawn tiles rather than across all tiles.
                    sw = !sw;
                }
            }
        }
        Mesh m = new Mesh();
        m.vertices = points.ToArray();
        m.uv = uvs.ToArray();
        m.triangles = indices.ToArray();
        m.Optimize();
        m.RecalculateBounds();
        m.RecalculateNormals();
        return m;
    }

    /// <summary>
    /// Writes all 257 × 257 samples, divided by 400, into a larger map at the given offset,
    /// regenerating first if needed.
    /// </summary>
    public void CopyHeightmap(float[,] toMap, int offsetX, int offsetY)
    {
        if (!isLoaded) Load();
        if (heightMap == null || isHeightmapChanged) GenerateHeightmap();
        for (int y = 0; y < 257; y++)
            for (int x = 0; x < 257; x++)
                toMap[y + offsetY, x + offsetX] = heightMap[y, x] / VERTICAL_SCALE;
    }

    /// <summary>
    /// Bilinear height at fractional tile coordinates; x = 1.3 gives sample column 5 with dx = 0.2.
    /// x and y must stay below 64 so that nx + 1 is in range.
    /// </summary>
    private float TreeHeight(float x, float y)
    {
        int nx = (int)(x * 4), ny = (int)(y * 4);
        float dx = x * 4 - nx, dy = y * 4 - ny;
        float h1 = heightMap[ny, nx];
        float h2 = heightMap[ny, nx + 1];
        float h3 = heightMap[ny + 1, nx];
        float h4 = heightMap[ny + 1, nx + 1];
        return h1 * (1 - dx) * (1 - dy) + h2 * dx * (1 - dy) + h3 * (1 - dx) * dy + h4 * dx * dy;
    }

    /// <summary>
    /// Tree instances in cell-normalized coordinates, rebuilt only when tiles change; null after
    /// TryCleanup.
    /// </summary>
    private List<TreeInstance> cachedTrees;

    public float RndValue()
    {
        return (float)rnd.NextDouble();
    }

    /// <summary>
    /// Returns min when the range is empty, otherwise a value in [min, max).
    /// </summary>
    public float RndRange(float min, float max)
    {
        if (min >= max) return min;
        return min + (max - min) * (float)rnd.NextDouble();
    }

    public Color RndRange(Color min, Color max)
    {
        return Color.Lerp(min, max, (float)rnd.NextDouble());
    }

    /// <summary>
    /// Upper bound excluded: RndRange(1, 4) gives 1, 2 or 3, and RndRange(3, 3) gives 3.
    /// </summary>
    public int RndRange(int min, int max)
    {
        if (min >= max) return min;
        return (rnd.Next() % (max - min)) + min;
    }

    /// <summary>
    /// Destroys everything this cell spawned. renderedObjects becomes null, which lets AddObjects
    /// rebuild on the next render.
    /// </summary>
    public void RemoveAllObjects()
    {
        if (cachedStickerGO)
        {
            UnityEngine.Object.Destroy(cachedStickerGO);
            cachedStickerGO = null;
        }
        if (renderedObjects != null)
        {
            foreach (GameObject go in renderedObjects)
                UnityEngine.Object.Destroy(go);
            renderedObjects = null;
        }
    }

    public void BecameInvisible()
    {
        RemoveAllObjects();
        // lastRendered is taken only when the cell was shown, so repeated calls do not push back
        // the cleanup time.
        if (isVisible) lastRendered = localTime;
        isVisible = false;
    }

    /// <summary>
    /// Once the cell has been hidden and loaded for more than 60 units of localTime, drops the
    /// render caches and releases data if nothing is unsaved. Returns true even when unsaved
    /// changes keep the data loaded.
    /// </summary>
    public bool TryCleanup()
    {
        if (!isVisible && isLoaded && lastRendered + 60 < localTime)
        {
            cachedTrees = null;
            renderObjects = null;
            if (renderedObjects != null)
            {
                Debug.LogWarning("Try cleanup " + GetCellName() + " rendered objects != null");
                RemoveAllObjects();
            }
            if (!isChanged)
            {
                TryRelease();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tile-layer geometry built per cell; recreated in PrepareAsyncPart when tiles change and
    /// turned into a mesh in AddObjects.
    /// </summary>
    private JRenderTerrainSticker sticker;
    private GameObject cachedStickerGO; // = null
    private GameObject cachedStickerObject; // = null

    /// <summary>
    /// Static clock shared by every cell; TryCleanup compares lastRendered against it.
    /// </summary>
    public static float localTime = 0f;
    private float lastRendered = -100;

    /// <summary>
    /// Must run before AddElementsAsyncPart, which needs cachedTrees and the sticker. A tile change
    /// clears cached trees and spawned objects and drops renderObjects, so the next pass
    /// regenerates all of them.
    /// </summary>
    public void PrepareAsyncPart()
    {
        if (cachedTrees == null)
        {
            cachedTrees = new List<TreeInstance>();
            areTilesChanged = true;
        }
        if (areTilesChanged)
        {
            cachedTrees.Clear();
            RemoveAllObjects();
            renderObjects = null;
        }
        if (this.hasVisibleWater && this.hiResWaterHeightMap == null)
            GenerateHRWaterHeightmap();
        if (areTilesChanged || sticker == null)
            sticker = new JRenderTerrainSticker(JElements.self.layerPrototypes.Length, CELL_SIZE, 0.5f);
    }

    /// <summary>
    /// Writes the cell's splat alpha and detail counts into shared arrays at the given offset, and
    /// when tiles changed, refills the sticker and cached trees. It also rebuilds object placements
    /// if renderObjects was dropped.
    /// </summary>
    public void AddElementsAsyncPart(float[, ,] alpha, JRenderTerrain.DetailMap[] detailMaps, int offsetX, int offsetY)
    {
        if (!isLoaded) Load();
        int offset = 0;
        JXSuccession[] successions = scenario.successions;
        JXTEExtraTileLayerPrototype[] prots = JElements.self.layerPrototypes;
        bool regenerateObjects = false;
        if (renderObjects == null)
        {
            renderObjects = new Dictionary<JElements.PrefabWrapper, List<GOData>>();
            regenerateObjects = true;
        }
        // The member generator is swapped out for per-tile generators below and restored at the
        // end.
        System.Random cachedPRNG = rnd;
        for (int cy = 0; cy < CELL_SIZE; cy++)
        {
            for (int cx = 0; cx < CELL_SIZE; cx++)
            {
                // Seeding from the global tile position gives each tile the same scatter on every
                // rebuild; offsetX + cx is OR-ed with the row shifted by 12 bits.
                rnd = new System.Random(offsetX + cx | ((cy + offsetY) << 12));
                int succ = (successionMap[offset]);
                int vege = (vegetationMap[offset]);
                int var = ((variantMap[offset]));
                JXTerrainTile t = successions[succ].vegetation[vege].tiles[var];
                // write alpha
                alpha[cy + offsetY, cx + offsetX, 0] = t.am0;
                alpha[cy + offsetY, cx + offsetX, 1] = t.am1;
                alpha[cy + offsetY, cx + offsetX, 2] = t.am2;
                // The fourth splat weight is whatever the first three leave, so the four add up to
                // 1.
                alpha[cy + offsetY, cx + offsetX, 3] = 1.0f - t.am2 - t.am1 - t.am0;
                // handle tiles
                if (areTilesChanged)
                {
                    foreach (int x in t.extraLayers)
                    {
                        // Layers that follow water lie on the hi-res water surface, and only when
                        // the cell has visible water; other layers use the terrain.
                        if (prots[x].useWaterHeights)
                        {
                            if (hasVisibleWater && hiResWaterHeightMap != null)
                                sticker.AddTile(x, cx, cy, hiResWaterHeightMap);
                        }
                        else
                            sticker.AddTile(x, cx, cy, heightMap);
                    }
                    foreach (JXTerrainTileTreeData td in t.trees)
                    {
                        TreeInstance ti = new TreeInstance();
                        ti.prototypeIndex = td.prototypeIndex;
                        float tempX = td.x, tempY = td.y, tempR = td.r;
                        // A positive radius moves the point by a random distance up to r in a
                        // random direction.
                        if (tempR > 0f)
                        {
                            float tempRandom = (float)rnd.NextDouble() * Mathf.PI * 2f;
                            tempR *= (float)rnd.NextDouble();
                            tempX += Mathf.Sin(tempRandom) * tempR;
                            tempY += Mathf.Cos(tempRandom) * tempR;
                        }
                        // Clamping to 0..0.999 keeps the point inside its own tile, which also
                        // keeps TreeHeight inside the heightmap.
                        tempX = cx + Mathf.Clamp(tempX, 0f, .999f);
                        tempY = cy + Mathf.Clamp(tempY, 0f, .999f);
                        float tempZ = TreeHeight(tempX, tempY);
                        // Stored normalized to the cell: x and z divided by 64, height divided by
                        // 400; AddTrees maps them into terrain space.
                        ti.position = new Vector3(tempX / 64f, tempZ / 400f, tempY / 64f);
                        ti.prototypeIndex = td.prototypeIndex;
                        ti.heightScale = RndRange(td.minHeight, td.maxHeight);
                        ti.widthScale = ti.heightScale * RndRange(td.minWidthVariance, td.maxWidthVariance);
                        Color cc = RndRange(td.colorFrom, td.colorTo);
                        ti.color = cc;
                        ti.lightmapColor = Color.white;
                        cachedTrees.Add(ti);
                    }
                }
                // Object placements are regenerated only when renderObjects was null at the start
                // of this call.
                if (regenerateObjects)
                {
                    foreach (JXTerrainTileObjectData o in t.objects)
                    {
                        GOData god = new GOData();
                        JElements.PrefabWrapper prefabWrapper = JElements.self.wrappedObjectPrefabs[o.index];
                        god.rotation = Quaternion.Euler(0f, o.angle, 0f);
                        float tempX = o.x, tempY = o.y, tempR = o.r;
                        if (tempR > 0f)
                        {
                            float tempRandom = (float)rnd.NextDouble() * Mathf.PI * 2f;
                            tempR *= (float)rnd.NextDouble();
                            tempX += Mathf.Sin(tempRandom) * tempR;
                            tempY += Mathf.Cos(tempRandom) * tempR;
                        }
                        tempX = cx + Mathf.Clamp(tempX, 0f, .999f);
                        tempY = cy + Mathf.Clamp(tempY, 0f, .999f);
                        god.pos = new Vector3(tempX, TreeHeight(tempX, tempY), tempY);
                        float hscale = JUtil.RndRange(ref rnd, o.minHeight, o.maxHeight);
                        float wscale = hscale * JUtil.RndRange(ref rnd, o.minWidthVariance, o.maxWidthVariance);
                        god.scale = new Vector3(wscale, hscale, wscale);
                        if (renderObjects.ContainsKey(prefabWrapper))
                        {
                            renderObjects[prefabWrapper].Add(god);
                        }
                        else
                        {
                            List<GOData> gods = new List<GOData>();
                            gods.Add(god);
                            renderObjects.Add(prefabWrapper, gods);
                        }
                    }
                }
                // A detail layer's 64 × 64 map is allocated on first use; tiles with a count of
                // zero leave their entry unchanged.
                for (int i = 0; i < t.detailCounts.Length; i++)
                {
                    int val = t.detailCounts[i];
                    if (val > 0)
                    {
                        JRenderTerrain.DetailMap map = detailMaps[i];
                        if (map.isEmpty)
                        {
                            map.map = new int[CELL_SIZE, CELL_SIZE];
                            map.isEmpty = false;
                        }
                        map.map[cy, cx] = val;
                    }
                }
                offset++;
            }
        }
        rnd = cachedPRNG;
        // Setting isVisible here is what lets AddAnimal and SetNewSuccessionAnimals treat the cell
        // as shown.
        areTilesChanged = false;
        isVisible = true;
    }

    /// <summary>
    /// Rescales cell-normalized tree positions into a terrain of the given resolution. With
    /// resolution 512 and offsetX 128, base is 0.25 and factor 0.125, so a local x of 0.5 becomes
    /// 0.3125; height is unchanged.
    /// </summary>
    public void AddTrees(List<TreeInstance> trees, int offsetX, int offsetY, int resolution)
    {
        if (cachedTrees != null)
        {
            float baseX = ((float)offsetX / resolution);
            float baseY = ((float)offsetY / resolution);
            float factor = (float)CELL_SIZE / resolution;
            foreach (TreeInstance ci in cachedTrees)
            {
                TreeInstance ti = ci;
                Vector3 pos = ci.position;
                ti.position = new Vector3(pos.x * factor + baseX, pos.y, pos.z * factor + baseY);
                trees.Add(ti);
            }
        }
    }

    /// <summary>
    /// Makes one submesh per tile layer that has indices, paired with that layer's material.
    /// Returns null when no layer is used, so no sticker object is created.
    /// </summary>
    private Material[] MakeStickerMesh(JRenderTerrainSticker sticker, ref Mesh mesh)
    {
        if (sticker == null)
        {
            Debug.LogError("No sticker!");
            return null;
        }
        if (sticker.points == null)
        {
            Debug.LogError("No sticker points!");
            return null;
        }
        if (mesh == null)
            mesh = new Mesh();
        mesh.vertices = sticker.points.ToArray();
        mesh.uv = sticker.uvs.ToArray();
        List<int[]> indices = new List<int[]>();
        List<Material> materials = new List<Material>();
        for (int i = 0; i < JElements.self.layerPrototypes.Length; i++)
        {
            if (sticker.indices[i] != null)
            {
                indices.Add(sticker.indices[i].ToArray());
                materials.Add(JElements.GetTileLayerPrototype(i).material);
            }
        }
        if (materials.Count == 0) return null;
        mesh.subMeshCount = indices.Count;
        for (int i = 0; i < indices.Count; i++)
            mesh.SetTriangles(indices[i], i);
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        return materials.ToArray();
    }

    /// <summary>
    /// Spawns the cell's decoration objects, sticker mesh, buildings and animals under parent.
    /// Returns at once if objects already exist, so it runs once per shown period until
    /// RemoveAllObjects resets renderedObjects.
    /// </summary>
    public void AddObjects(GameObject parent, float offsetX, float offsetY, float scale)
    {
        if (renderedObjects != null) return;
        Transform parentT = parent.transform;
        if (renderedObjects == null)
            renderedObjects = new List<GameObject>();
        else if (renderedObjects.Count > 0)
        {
            foreach (GameObject go in renderedObjects)
                UnityEngine.Object.Destroy(go);
            renderedObjects.Clear();
            Debug.LogError("Needed to clear rendered objects!");
        }
        if (cachedStickerGO)
        {
            UnityEngine.Object.Destroy(cachedStickerGO);
            cachedStickerGO = null;
            Debug.LogError("Needed to clear sticker object!");
        }
        // Only x and z are scaled, because heights are already in world units.
        Vector3 vscale = new Vector3(scale, 1f, scale);
        foreach (KeyValuePair<JElements.PrefabWrapper, List<GOData>> kvp in renderObjects)
        {
            GameObject o = kvp.Key.prefab;
            int len = kvp.Value.Count;
            if (len == 0)
            {
                Debug.LogError("Shouldn't happen!");
                continue;
            }
            // A prefab with a single placement is instantiated directly instead of being merged.
            if (len == 1)
            {
                GOData god = kvp.Value[0];
                GameObject go = (GameObject)UnityEngine.Object.Instantiate(o);
                Transform t = go.transform;
                t.parent = parent.transform;
                Vector3 pos = god.pos;
                pos.Scale(vscale);
                t.localPosition = new Vector3(offsetX, 0f, offsetY) + pos;
                t.localRotation = god.rotation;
                t.localScale = god.scale;
                go.layer = 8;
                renderedObjects.Add(go);
            }
            else
            {
                // multiple instances...
                Mesh mp = o.GetComponent<MeshFilter>().sharedMesh;
                int lv = mp.vertexCount;
                Material mat = o.renderer.sharedMaterial;
                List<CombineInstance> cis = new List<CombineInstance>();
                int cvert = 0;
                foreach (GOData god in kvp.Value)
                {
                    Matrix4x4 mat4 = new Matrix4x4();
                    Vector3 pos = god.pos;
                    pos.Scale(vscale);
                    mat4.SetTRS(pos, god.rotation, god.scale);
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = mp;
                    ci.subMeshIndex = 0;
                    ci.transform = mat4;
                    // Starts a new merged object before the vertex total reaches 65000, keeping
                    // each combined mesh under the 16-bit index limit of Unity meshes.
                    if (cvert + lv >= 65000)
                    {
                        GameObject goz = MakeGOOfMeshInstances(parentT, "objects " + o.name, cis, mat, new Vector3(offsetX, 0f, offsetY), 8);
                        renderedObjects.Add(goz);
                        cis.Clear();
                        cvert = 0;
                    }
                    cis.Add(ci);
                    cvert += lv;
                }
                // Flushes the last batch, which holds at least one instance because the list had
                // two or more.
                GameObject go = MakeGOOfMeshInstances(parentT, "objects " + o.name, cis, mat, new Vector3(offsetX, 0f, offsetY), 8);
                renderedObjects.Add(go);
            }
        }
        Mesh stickerMesh = null;
        Material[] stickerMaterials = MakeStickerMesh(sticker, ref stickerMesh);
        if (stickerMaterials != null)
        {
            GameObject stickerGO = new GameObject("sticker" + xIndex + ":" + yIndex);
            Transform t = stickerGO.transform;
            t.parent = parentT;
            t.localPosition = new Vector3(offsetX, 0f, offsetY);
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            MeshFilter filter = stickerGO.AddComponent<MeshFilter>();
            MeshRenderer renderer = stickerGO.AddComponent<MeshRenderer>();
            filter.sharedMesh = stickerMesh;
            renderer.sharedMaterials = stickerMaterials;
            cachedStickerGO = stickerGO;
        }
        foreach (KeyValuePair<string, List<BuildingData>> kvp in buildings)
        {
            List<BuildingData> lbd = kvp.Value;
            int cint = lbd.Count;
            if (cint == 0)
            {
                Debug.LogError("Shouldn't happen!");
                continue;
            }
            // In house-editing mode each building gets its own object with a box collider from its
            // mesh bounds and a JBuildingHandle that refers back to this cell and record;
            // otherwise each material group is merged.
            if (JConfig.editHouses)
            {
                foreach (BuildingData bd in lbd)
                {
                    GameObject go = (GameObject)UnityEngine.Object.Instantiate(bd.building.prefab);
                    Collider col = go.GetComponent<Collider>();
                    if (col) UnityEngine.Object.DestroyImmediate(col);
                    if (JConfig.editHouses)
                    {
                        MeshFilter mf = go.GetComponent<MeshFilter>();
                        BoxCollider bc = go.AddComponent<BoxCollider>();
                        mf.sharedMesh.RecalculateBounds();
                        Bounds bb = mf.sharedMesh.bounds;
                        bc.center = bb.center;
                        bc.size = bb.size;
                        JBuildingHandle handle = go.AddComponent<JBuildingHandle>();
                        handle.cell = this;
                        handle.data = bd;
                    }
                    go.layer = 12;
                    go.tag = "BuildingHandle";
                    Transform t = go.transform;
                    t.parent = parentT;
                    Vector3 pos = bd.pos;
                    pos.Scale(vscale);
                    t.localPosition = pos + new Vector3(offsetX, 0f, offsetY);
                    t.localRotation = bd.rotation;
                    t.localScale = bd.scale;
                    renderedObjects.Add(go);
                }
            }
            else
            {
                // multiple instances...
                int cv = 0;
                List<CombineInstance> cis = new List<CombineInstance>();
                for (int i = 0; i < cint; i++)
                {
                    BuildingData bd = lbd[i];
                    Mesh mp = bd.building.mesh;
                    CombineInstance ci = new CombineInstance();
                    Matrix4x4 mat4 = new Matrix4x4();
                    Vector3 pos = bd.pos;
                    pos.Scale(vscale);
                    mat4.SetTRS(pos, bd.rotation, bd.scale);
                    ci.mesh = mp;
                    ci.subMeshIndex = 0;
                    ci.transform = mat4;
                    // Same 65000-vertex batching as for decoration objects.
                    if (mp.vertexCount + cv >= 65000)
                    {
                        GameObject go = MakeGOOfMeshInstances(parentT, "buildings " + bd.building.matName, cis, bd.building.material, new Vector3(offsetX, 0f, offsetY), 12);
                        renderedObjects.Add(go);
                        cis.Clear();
                        cv = 0;
                    }
                    cis.Add(ci);
                    cv += mp.vertexCount;
                }
                GameObject go2 = MakeGOOfMeshInstances(parentT, "buildings " + lbd[0].building.matName, cis, lbd[0].building.material, new Vector3(offsetX, 0f, offsetY), 12);
                renderedObjects.Add(go2);
            }
        }

        // Animals are placed at tile centres with the centre heightmap sample, as in PlaceAnimal.
        foreach (AnimalData ad in animals)
        {
            float posX = offsetX + (ad.x + .5f) * scale, posZ = offsetY + (ad.y + .5f) * scale;
            float posY = heightMap[(ad.y << 2) + 2, (ad.x << 2) + 2] + .5f;
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(JElements.GetAnimalPrefab(ad.t), new Vector3(posX, posY, posZ), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
            go.transform.parent = parent.transform;
            go.transform.localScale = new Vector3(slootOffset, slootOffset, slootOffset);
            go.GetComponent<JAnimal>().animalData = ad;
            ad.go = go;
            renderedObjects.Add(go);
        }

        foreach (AnimalData ad in successionAnimals)
        {
            float posX = offsetX + (ad.x + .5f) * scale, posZ = offsetY + (ad.y + .5f) * scale;
            float posY = heightMap[(ad.y << 2) + 2, (ad.x << 2) + 2] + .5f;
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(JElements.GetAnimalPrefab(ad.t), new Vector3(posX, posY, posZ), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
            go.transform.parent = parent.transform;
            go.GetComponent<JAnimal>().animalData = ad;
            ad.go = go;
            renderedObjects.Add(go);
        }
    }

    /// <summary>
    /// Merges the instances into one new mesh with a single material, placed at localPos under
    /// parent on the given layer.
    /// </summary>
    private GameObject MakeGOOfMeshInstances(Transform parent, string name, List<CombineInstance> combineInstances, Material mat, Vector3 localPos, int layer)
    {
        GameObject go = new GameObject(name);
        Transform t = go.transform;
        t.parent = parent;
        t.localPosition = localPos;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = layer;
        MeshFilter mf = go.AddComponent<MeshFilter>();
        Mesh m = new Mesh();
        m.CombineMeshes(combineInstances.ToArray(), /* mergeSubmeshes */true, /* useMatrices */true);
        mf.sharedMesh = m;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        return go;
    }

    /// <summary>
    /// Writes one element per building with world position = cell offset in tiles * 20 plus the
    /// building position with x and z * 20. The id is raised before use, so the first building gets
    /// the caller's id + 1 and the caller's counter ends at the last id written.
    /// </summary>
    public void ExportBuildings(XmlTextWriter writer, ref int id)
    {
        Vector3 w = new Vector3(xOffset * 20f, 0f, yOffset * 20f);
        foreach (List<BuildingData> l in buildings.Values)
            foreach (BuildingData b in l)
            {
                id++;
                writer.WriteStartElement("building");
                writer.WriteAttributeString("id", id.ToString());
                writer.WriteAttributeString("name", b.building.name);
                Vector3 p = b.pos;
                p.x *= 20f;
                p.z *= 20f;
                writer.WriteAttributeString("position", JUtil.V3ToStr(p + w));
                writer.WriteAttributeString("rotation", JUtil.V3ToStr(b.rotation.eulerAngles));
                writer.WriteAttributeString("scale", JUtil.V3ToStr(b.scale));
                writer.WriteEndElement();
            }
    }
}
