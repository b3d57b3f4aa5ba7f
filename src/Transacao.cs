namespace Transacoes
{
	using System;

	/// <summary>
	/// Recursos comuns às transações trocadas com Saturno e Tethys.
	/// </summary>
	public class Transacao
	{
		/// <summary>
		/// Hash MD5 do texto em ISO-8859-1 (a codificação que as mensagens declaram), em 32 dígitos hexadecimais minúsculos.
		/// </summary>
		public static string CalcularMD5Hash(string texto)
		{
			byte[] bytes = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(texto);
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(bytes);

			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}
	}
}
