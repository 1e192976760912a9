namespace ZWave { }
