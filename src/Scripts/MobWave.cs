using System;

[Serializable]
public class MobWave
{
}
