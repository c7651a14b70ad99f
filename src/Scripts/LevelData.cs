/*
 * Holds an Inspector-editable list of MobWave entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelData : MonoBehaviour
{
    public List<MobWave> Waves = new List<MobWave>();
}
