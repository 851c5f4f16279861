/*
 * Builds flotsam fields under this object, with one child holder per entry in datas. For each
 * entry it walks every cell of the config's noise grid and turns the cell's noise into a count of
 * objects. It passes jittered, centred positions to the config's OnCreate. The build is a
 * coroutine that yields whenever maxMs of work has passed, and each start stops the previous build
 * held in creationRoutine. Placement draws come from a System.Random seeded with randSeed.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics; // stopwatch
using UnityEngine;

namespace TelveVia
{
  [ExecuteInEditMode]
  public class FlotsamDescriptor : MonoBehaviour
  {
    public static FlotsamDescriptor instance;

    [System.Serializable]
    public class Data
    {
      public FlotsamConfigAsset config;
      public float globalNoise;
      public float density;
      public int randSeed;
    }

    public Data[] datas;

    public float globalNoise; // 0..1
    Coroutine creationRoutine;
    Stopwatch timer = new Stopwatch();


    void Awake()
    {
      instance = this;
    }

    public void Apply(float maxMs=8)
    {
      // The running build is stopped first so that two coroutines never add objects to the same
      // holders at once.
      if (creationRoutine!=null)
       {
        StopCoroutine(creationRoutine);
      }
      creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));  
    }

    public Coroutine ApplyCoroutine(float maxMs=8)
    {
      if (creationRoutine!=null)
       {
        StopCoroutine(creationRoutine);
      }
      creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));
      return creationRoutine;
    }

    public void CreateFlotsam(float maxMs=8)
    {
      if (creationRoutine!=null)
       {
        StopCoroutine(creationRoutine);
      }
      creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));
    }

    // Use this for initialization
    void Start()
    {
      // With ExecuteInEditMode, Start also runs in the editor, so this check keeps automatic
      // builds to play mode.
      if (Application.isPlaying)
      {
        CreateFlotsam();
      }
    }

    public void ClearGeo()
    {
      for (int i=0; i < transform.childCount; i++)
      {
        transform.GetChild(i).ClearChildren();
      }
    }

    public IEnumerator CreateFlotsamAsync(float maxMs)
    {
      ClearGeo();
  
      if (datas != null)
      {
        // Holders beyond the number of entries are destroyed from the front until the counts
        // match.
        while ((transform.childCount) > datas.Length)
        {
          DestroyImmediate(transform.GetChild(0).gameObject);
        }

        for (int dIdx = 0; dIdx < datas.Length; dIdx++)
        {
          Data data = datas[dIdx];

          if ((data == null) || (data.config == null))
          {
            UnityEngine.Debug.LogError("Invalid data or config for flotsam");
            continue;
          }

          if (data.config.noise == null)
          {
            UnityEngine.Debug.LogError("Noise is missing for flotsam config : " + data.config.name);
            continue;
          }

          Transform holder;
          if (transform.childCount <= dIdx)
          {
            holder = new GameObject("holder").transform;
            holder.parent = transform;
            holder.Reset();
          }
          else
          {
            holder = transform.GetChild(dIdx);
          }
        
          FlotsamConfigAsset cfg = data.config;
          float sizePerUnit = cfg.sizePerUnit;
          CachedNoise3D noise = cfg.noise;
          int cellCountX = noise.cellCountX;
          int cellCountY = noise.cellCountY;
          int cellCountZ = noise.cellCountZ;

          System.Random placementRand = new System.Random(data.randSeed);

          cfg.Init(placementRand);
          float densityThreshold = cfg.densityThreshold;
          float densityMultiplier = cfg.densityMultiplier;

          float variance = sizePerUnit * 0.9f;
          Vector3 pos = Vector3.zero;

          // Half the grid extent is subtracted from every position so the field is centred on the
          // holder. With 10 cells of 150 units the offset is 750, which puts cell 0 at -750 and
          // cell 9 at 600 before jitter.
          Vector3 offset = new Vector3(cellCountX * sizePerUnit * 0.5f, 
                                       cellCountY * sizePerUnit * 0.5f, 
                                       cellCountZ * sizePerUnit * 0.5f);

          // The grid is read at coordinates shifted by the seed and by 0.7 and 0.377 of it, so
          // different seeds sample different parts of the noise.
          int ry = (int)(data.randSeed * 0.7f);
          int rz = (int)(data.randSeed * 0.377f);

          timer.Reset();
          timer.Start();
          for (int x = 0; x < cellCountX; x++)
          {
            for (int y = 0; y < cellCountY; y++)
            {
              for (int z = 0; z < cellCountZ; z++)
              {
                float localNoise = noise.GetWrappedData(x + data.randSeed, y + ry, z + rz);

                // how many to make?
                float chance = (localNoise - densityThreshold) * densityMultiplier;
             
                // The loop runs ceil(chance) times for a positive chance and not at all otherwise.
                // With threshold 0.35 and multiplier 3, noise 0.6 gives 0.75 and one object, and
                // noise 0.9 gives 1.65 and two objects.
                for (float i = 0; i < chance; i++)
                {
                  pos.x = x * sizePerUnit;
                  pos.y = y * sizePerUnit;
                  pos.z = z * sizePerUnit;

                  pos.x += placementRand.Variance(variance);
                  pos.y += placementRand.Variance(variance);
                  pos.z += placementRand.Variance(variance);

                  pos.x -= offset.x;
                  pos.y -= offset.y;
                  pos.z -= offset.z;
    
                  cfg.OnCreate(holder, pos, localNoise, placementRand, data.density);

                  timer.Stop();
                  if (timer.ElapsedMilliseconds > maxMs)
                  {
                    yield return null;  //for execution in chunks
                    timer.Reset();
                  }
                  timer.Start();
                }
              }
            }
          }
          timer.Stop();

          // Combine runs only after the whole grid for this entry is placed, so a build stopped
          // midway leaves that holder's objects uncombined.
          StaticBatchingUtility.Combine(holder.gameObject);
        }
      }
    }
  }
}
