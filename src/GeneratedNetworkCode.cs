using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// 네트워크 메시지의 배열 읽기와 쓰기
    /// </summary>
    public static class GeneratedNetworkCode
    {
        /// <summary>
        /// 장면 정보 배열을 쓴다: 개수(ushort), 그다음 각 장면의 money, experience, time, score, playerCount.
        /// </summary>
        /// <param name="writer">쓰기 도구</param>
        /// <param name="value">장면 정보 배열 (null은 빈 배열로 쓴다)</param>
        public static void _WriteArrayGameSceneInfo_None(NetworkWriter writer, GameSceneInfo[] value)
        {
            if (value == null)
            {
                writer.Write((short)0);

                return;
            }

            // The count is an unsigned 16-bit number sent in a short's two bytes.
            writer.Write((short)value.Length);
            foreach (var info in value)
            {
                writer.WritePackedUInt32((uint)info.data.money);
                writer.WritePackedUInt32((uint)info.data.experience);
                writer.WritePackedUInt32((uint)info.data.time);
                writer.WritePackedUInt32((uint)info.data.score);
                writer.WritePackedUInt32((uint)info.playerCount);
            }
        }

        /// <summary>
        /// _WriteArrayGameSceneInfo_None이 쓴 장면 정보 배열을 읽는다.
        /// </summary>
        /// <param name="reader">읽기 도구</param>
        /// <returns>장면 정보 배열</returns>
        public static GameSceneInfo[] _ReadArrayGameSceneInfo_None(NetworkReader reader)
        {
            var infos = new GameSceneInfo[(ushort)reader.ReadInt16()];
            for (int i = 0; i < infos.Length; ++i)
            {
                GameSceneData data;
                data.money = (int)reader.ReadPackedUInt32();
                data.experience = (int)reader.ReadPackedUInt32();
                data.time = (int)reader.ReadPackedUInt32();
                data.score = (int)reader.ReadPackedUInt32();
                infos[i] = new GameSceneInfo(data, (int)reader.ReadPackedUInt32());
            }

            return infos;
        }
    }
}
