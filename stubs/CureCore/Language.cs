// Stand-in for the maker's CureCore language table: the texts the control shows, in English
// (language id 9) and Spanish (language id 10); any other id gets English.
using System.Collections.Generic;

namespace CureCore
{
	public class Language
	{
		public enum StringId
		{
			ReflashStatus,
			DownloadComplete,
			FailToDownload,
			DescNoResponse,
			DescNack,
			DescDriverError,
			DescFailToReadCalFile,
			DescInvalidCalFileCRC,
			DescInvalidUdsKey,
			DescUnsupportedEcuDetected,
			DescUnknownError,
			DescRunLocation,
			DescValidatingCalFile,
			DescErasingDefaultCal,
			DescLoadingCalFile,
			DescIncompatibleBootLoaderVersion,
			DescUpdateToolVersion,
			DescNegativeResponse,
			DescOutOfRange,
			DescBufferOverflow,
			DescGeneral,
			DescInvalidDataCrc,
			DescInvalidKey,
			DescInvalidId,
			DescDeviceLocked,
			DescAccessCtrl,
			DescFlashAddr,
			DescFlashErase,
			DescDriverVoltage,
			DescDriverInit,
			DescFlash,
			DescInvalidLid,
			DescInvalidLidSelect,
			DescInvalidHashVersion,
			DescInvalidLidVersion,
			DescInvalidSblLength,
			DescNonFatal,
			DescWriteComplete,
			DescReadComplete,
			DescResetComplete,
			DescClearComplete,
			DescVerifyFailure,
			DescEraseFailure,
			DescWriteFailure,
			DescReadFailure,
			DescResetFailure,
			DescClearFailure,
			DescBusy,
			FormatElapsedTime,
			FormatEstimatedTime,
			MinuteString,
			SecondString,
			MilliSecond
		}

		/// <summary>
		/// Each entry holds the English text, then the Spanish one.
		/// </summary>
		private static readonly Dictionary<StringId, string[]> texts = new Dictionary<StringId, string[]>
		{
			{ StringId.ReflashStatus, new[] { "Reflash status", "Estado de la reprogramación" } },
			{ StringId.DownloadComplete, new[] { "Download complete", "Descarga completada" } },
			{ StringId.FailToDownload, new[] { "Download failed: {0}", "La descarga falló: {0}" } },
			{ StringId.DescNoResponse, new[] { "the ECU does not respond", "la ECU no responde" } },
			{ StringId.DescNack, new[] { "the ECU refused the request", "la ECU rechazó la solicitud" } },
			{ StringId.DescDriverError, new[] { "datalink adapter error", "error del adaptador de enlace de datos" } },
			{ StringId.DescFailToReadCalFile, new[] { "the calibration file cannot be read", "no se puede leer el archivo de calibración" } },
			{ StringId.DescInvalidCalFileCRC, new[] { "the calibration file's CRC is invalid", "el CRC del archivo de calibración no es válido" } },
			{ StringId.DescInvalidUdsKey, new[] { "invalid security key", "clave de seguridad no válida" } },
			{ StringId.DescUnsupportedEcuDetected, new[] { "unsupported ECU", "ECU no compatible" } },
			{ StringId.DescUnknownError, new[] { "unknown error", "error desconocido" } },
			{ StringId.DescRunLocation, new[] { "Preparing: {0}", "Preparando: {0}" } },
			{ StringId.DescValidatingCalFile, new[] { "validating the calibration file", "validando el archivo de calibración" } },
			{ StringId.DescErasingDefaultCal, new[] { "erasing the default calibration", "borrando la calibración predeterminada" } },
			{ StringId.DescLoadingCalFile, new[] { "loading the calibration file", "cargando el archivo de calibración" } },
			{ StringId.DescIncompatibleBootLoaderVersion, new[] { "Incompatible boot loader version: {0}", "Versión del cargador de arranque incompatible: {0}" } },
			{ StringId.DescUpdateToolVersion, new[] { "update the tool", "actualice la herramienta" } },
			{ StringId.DescNegativeResponse, new[] { "negative response", "respuesta negativa" } },
			{ StringId.DescOutOfRange, new[] { "request out of range", "solicitud fuera de rango" } },
			{ StringId.DescBufferOverflow, new[] { "buffer overflow", "desbordamiento del búfer" } },
			{ StringId.DescGeneral, new[] { "general error", "error general" } },
			{ StringId.DescInvalidDataCrc, new[] { "invalid data CRC", "CRC de datos no válido" } },
			{ StringId.DescInvalidKey, new[] { "invalid key", "clave no válida" } },
			{ StringId.DescInvalidId, new[] { "invalid identifier", "identificador no válido" } },
			{ StringId.DescDeviceLocked, new[] { "the ECU is locked", "la ECU está bloqueada" } },
			{ StringId.DescAccessCtrl, new[] { "access denied", "acceso denegado" } },
			{ StringId.DescFlashAddr, new[] { "invalid flash address", "dirección de memoria flash no válida" } },
			{ StringId.DescFlashErase, new[] { "flash erase failed", "falló el borrado de la memoria flash" } },
			{ StringId.DescDriverVoltage, new[] { "flash driver voltage out of range", "tensión del controlador de flash fuera de rango" } },
			{ StringId.DescDriverInit, new[] { "flash driver did not start", "el controlador de flash no se inició" } },
			{ StringId.DescFlash, new[] { "flash error", "error de la memoria flash" } },
			{ StringId.DescInvalidLid, new[] { "invalid logical id", "identificador lógico no válido" } },
			{ StringId.DescInvalidLidSelect, new[] { "invalid logical id selection", "selección de identificador lógico no válida" } },
			{ StringId.DescInvalidHashVersion, new[] { "invalid hash version", "versión de hash no válida" } },
			{ StringId.DescInvalidLidVersion, new[] { "invalid logical id version", "versión de identificador lógico no válida" } },
			{ StringId.DescInvalidSblLength, new[] { "invalid secondary boot loader length", "longitud del cargador secundario no válida" } },
			{ StringId.DescNonFatal, new[] { "non-fatal error", "error no fatal" } },
			{ StringId.DescWriteComplete, new[] { "write complete", "escritura completada" } },
			{ StringId.DescReadComplete, new[] { "read complete", "lectura completada" } },
			{ StringId.DescResetComplete, new[] { "reset complete", "reinicio completado" } },
			{ StringId.DescClearComplete, new[] { "clear complete", "borrado completado" } },
			{ StringId.DescVerifyFailure, new[] { "verification failed", "falló la verificación" } },
			{ StringId.DescEraseFailure, new[] { "erase failed", "falló el borrado" } },
			{ StringId.DescWriteFailure, new[] { "write failed", "falló la escritura" } },
			{ StringId.DescReadFailure, new[] { "read failed", "falló la lectura" } },
			{ StringId.DescResetFailure, new[] { "reset failed", "falló el reinicio" } },
			{ StringId.DescClearFailure, new[] { "clear failed", "falló el borrado" } },
			{ StringId.DescBusy, new[] { "the ECU is busy", "la ECU está ocupada" } },
			{ StringId.FormatElapsedTime, new[] { "Elapsed: {0}", "Transcurrido: {0}" } },
			{ StringId.FormatEstimatedTime, new[] { "Remaining: {0}", "Restante: {0}" } },
			{ StringId.MinuteString, new[] { "min", "min" } },
			{ StringId.SecondString, new[] { "s", "s" } },
			{ StringId.MilliSecond, new[] { "ms", "ms" } }
		};

		private int index;

		private Language(int index)
		{
			this.index = index;
		}

		public static Language CreateInstance(int id)
		{
			return new Language(id == 10 ? 1 : 0);
		}

		public string GetString(StringId id)
		{
			return texts[id][index];
		}
	}
}
