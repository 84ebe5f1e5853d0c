/*
 * Serializable account record whose fields are held in obscured types; most string fields start
 * empty rather than null.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

namespace Datas
{
    [Serializable]
    public class Account : MFData
    {
        public ObscuredLong id;

        public ObscuredString email = string.Empty;
        public ObscuredString name = string.Empty;
        public ObscuredString server = string.Empty;
        public ObscuredString socialId = string.Empty;
        public ObscuredString socialToken = string.Empty;
        public ObscuredString localCode = string.Empty;
        public ObscuredInt notificationOn;
        public ObscuredString iconImageUrl = string.Empty;
        public ObscuredString profileImageUrl = string.Empty;
        /// <summary>
        /// Unlike most strings here, this field and the ignored strings below start as null.
        /// </summary>
        public ObscuredString lastLoginTime;
        public ObscuredInt totalLogin;
        public ObscuredInt debug;
        public ObscuredInt isPaid;
        public ObscuredInt isFirstPaid;
        public ObscuredString password = string.Empty;
        public ObscuredString deviceType = string.Empty;
        public ObscuredString deviceModel = string.Empty;
        public ObscuredString deviceId = string.Empty;
        public ObscuredString notificationId = string.Empty;
        public ObscuredString versionName = string.Empty;
        public ObscuredString versionCode = string.Empty;
        public ObscuredString mode = string.Empty;

        /// <summary>
        /// JsonFx skips these JsonIgnore fields, so they are not written out or read back with the
        /// rest of the record.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public ObscuredString oldLastLoginTime;
        [JsonFx.Json.JsonIgnore]
        public ObscuredString saveData;        
        [JsonFx.Json.JsonIgnore]
        public ObscuredLong playerId;
	}
}
