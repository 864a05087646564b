namespace Garvador
{
    using global::System;

    [Serializable]
    public class CameraConfig
    {
        /// <summary>
        /// Defaults apply when serialized data omits a field.
        /// </summary>
        public float    shakeTime = 0.6F;       // Время
        public float    shakePeriod = 30.0F;    // Частота
        public float    shakeAmplitude = 3.0F;  // Амплитуда (амплитуда смещения - не скорости)
        public float    strikeAmplitude = 1.5F; // Амплитуда для единичного смещения
    }
}
