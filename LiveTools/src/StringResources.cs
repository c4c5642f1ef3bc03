/*
 * Recovers the program's text resources by integer id from a resource embedded in the executing
 * assembly. Decode(int) answers repeated ids from a concurrent cache and sends misses to
 * Decode(int, bool). On first use, that method opens the resource through PayloadReader, reads a
 * key header and derives a key from seed, an integrity token and a seeded sequence. Each entry is
 * found by mixing the id with that key, unmasked byte by byte, optionally decompressed and turned
 * into a string. The static constructor runs before any decode and sets seed and flags, which the
 * first open consumes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Text;

internal static partial class StringResources
{
	/// <summary>
	/// Opened under the cache lock on the first decode and closed once the cache reaches a fixed
	/// count; null means the next miss reopens it.
	/// </summary>
	private static PayloadReader reader;

	/// <summary>
	/// Collects the caller checks made during setup; later steps compare it with fixed values to
	/// choose how the result is built.
	/// </summary>
	private static int state;

	/// <summary>
	/// Set only when the header's first length is nonzero; every entry then uses these bytes
	/// instead of reading its own key.
	/// </summary>
	private static byte[] sharedKey;

	/// <summary>
	/// Written by the static constructor and read once when the reader is first opened, then
	/// zeroed.
	/// </summary>
	private static int seed;

	/// <summary>
	/// Holds the derived key so that later lookups skip the derivation and reuse it as keyBase.
	/// </summary>
	private static int key;

	/// <summary>
	/// Per-entry key length used when there is no shared key; -1 means each entry stores its own
	/// length before its key bytes.
	/// </summary>
	private static short keyLength;

	/// <summary>
	/// Maps the caller's id to an interned string; the same object is the lock for reader setup and
	/// teardown.
	/// </summary>
	private static ConcurrentDictionary<int, string> cache;

	/// <summary>
	/// This assembly's public key token, or null when it has none; when present it adds a second
	/// mask over decoded bytes.
	/// </summary>
	private static byte[] publicKeyToken;

	private static DecodeFlags flags;

	/// <summary>
	/// A cache hit returns without taking any lock; a miss runs the full decode with storing
	/// enabled.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string Decode(int id)
	{
		string text;
		if (cache.TryGetValue(id, out text))
		{
			return text;
		}
		return Decode(id, true);
	}

	/// <summary>
	/// Looks at the frame two levels above (or frame 1 of a full trace if that is missing),
	/// classifies its declaring type, sets one DecodeFlags bit and xors a matching constant into
	/// seed.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResources()
	{
		int num = 1935037465;
		int num2 = 1458844741 - num;
		cache = new ConcurrentDictionary<int, string>();
		int num3 = 2;
		StackTrace stackTrace = new StackTrace(num3, false);
		num3 -= 2;
		StackFrame frame = stackTrace.GetFrame(num3);
		int num4 = num3;
		if (frame == null)
		{
			stackTrace = new StackTrace();
			num4 = 1;
			frame = stackTrace.GetFrame(num4);
		}
		int num5 = ~-(-~~-~-~-~((num ^ 656801610) + num2)) ^ ~-(-~~-~-~(1144641118 - num - num2));
		MethodBase method = frame != null ? frame.GetMethod() : null;
		if (frame != null)
		{
			num5 ^= -~~-(-~-~~(-1685746668 + num ^ num2));
		}
		Type type = method != null ? method.DeclaringType : null;
		// A RuntimeMethodHandle type counts as Reflected; a null type is settled by
		// IsTrustedCaller; any other type counts as Trusted.
		if (type == typeof(RuntimeMethodHandle))
		{
			flags |= DecodeFlags.Reflected;
			num5 ^= (num ^ -1865697462) - num2 + num3;
		}
		else if (type == null)
		{
			if (IsTrustedCaller(stackTrace, num4))
			{
				num5 ^= -~-~-~-~~-~(-1883728309 - num ^ num2) - num3;
				flags = DecodeFlags.Trusted | flags;
			}
			else
			{
				flags |= DecodeFlags.Untrusted;
				num5 ^= ~-(-~~-(-~~-~((num ^ -1865737363) - num2)));
			}
		}
		else
		{
			num5 ^= ~-(-~~-(-~~-~(-1883728305 - num ^ num2))) - num3;
			flags |= DecodeFlags.Trusted;
		}
		// Adds rather than assigns, so whatever seed already held is kept.
		seed = num5 + seed;
	}

	/// <summary>
	/// The loop only repeats for redirect entries, which rewrite id and check the cache for the new
	/// id; all stream reads happen under the lock, while unmasking and string building run
	/// afterwards on local copies.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decode(int id, bool store)
	{
		int num = -466415836;
		int num2 = -608076400 + num;
		string text = null;
		bool redirected = false;
		byte[] array;
		byte[] ha;
		byte[] token;
		int num17;
		int num19;
		int num20;
		int num21;
		while (true)
		{
			if (redirected && cache.TryGetValue(id, out text))
			{
				return text;
			}
			lock (cache)
			{
				int keyBase;
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					state |= -1539297702 - num - num2;
					StringBuilder stringBuilder = new StringBuilder();
					int chars = 2076222355 ^ num ^ num2;
					// The resource name is built two characters at a time from the low and high 16
					// bits of each int, in the order shown.
					stringBuilder.Append((char)chars).Append((char)(chars >> 16));
					chars = 1145152112 - num + num2;
					stringBuilder.Append((char)chars).Append((char)(chars >> 16));
					chars = -1144218213 + num ^ num2;
					stringBuilder.Append((char)(chars >> 16)).Append((char)chars);
					chars = -1003963425 - num - num2;
					stringBuilder.Append((char)chars).Append((char)(chars >> 16));
					chars = (num ^ -2076337035) + num2;
					stringBuilder.Append((char)(chars >> 16)).Append((char)chars);
					chars = -1540899872 - num ^ num2;
					stringBuilder.Append((char)chars);
					Stream manifestResourceStream = assembly.GetManifestResourceStream(stringBuilder.ToString());
					int num3 = 2;
					StackTrace stackTrace = new StackTrace(num3, false);
					state ^= (1540914542 + num + num2) | num3;
					num3 -= 2;
					StackFrame frame = stackTrace.GetFrame(num3);
					int num4 = num3;
					if (frame == null)
					{
						stackTrace = new StackTrace();
						num4 = 1;
						frame = stackTrace.GetFrame(num4);
					}
					MethodBase method = frame != null ? frame.GetMethod() : null;
					state ^= num3 + (-1540908200 - num ^ num2);
					Type type = method != null ? method.DeclaringType : null;
					if (frame == null)
					{
						state ^= (-1539455781 ^ num) + num2;
					}
					// Repeats the constructor's caller classification, here only to steer state.
					bool trusted = type == typeof(RuntimeMethodHandle);
					state ^= num + -608076560 ^ num2;
					if (!trusted)
					{
						trusted = type == null;
						if (trusted)
						{
							if (IsTrustedCaller(stackTrace, num4))
							{
								trusted = false;
							}
							else
							{
								state ^= 608295683 - num + num2;
							}
						}
					}
					if (trusted == (stackTrace != null))
					{
						state = 32 ^ state;
					}
					state ^= (1539807990 ^ num ^ num2) | (num3 + 1);
					reader = new PayloadReader(manifestResourceStream);
					// Header: the first masked short is the shared key length; zero means
					// per-entry keys and a second short supplies keyLength.
					short num5 = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~-~(num + 1540905558 + num2)));
					if (num5 == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-~-~-~((num ^ 1539809148) - num2)));
					}
					else
					{
						sharedKey = reader.ReadBytes(num5);
					}
					AssemblyName assemblyName = GetAssemblyName(assembly);
					publicKeyToken = GetPublicKeyToken(assemblyName);
					keyBase = seed;
					seed = 0;
					keyBase ^= num + -663938708 + num2;
					long num7 = AssemblyIntegrity.ComputeIntegrityToken();
					keyBase ^= (int)(uint)num7;
					keyBase ^= 2129660449 ^ num ^ num2;
					keyBase ^= 662548105 - num + num2;
					int num8 = keyBase ^ (719693248 ^ num ^ num2);
					int num9 = 0;
					int an2 = num8;
					// Each value from the seeded sequence is stirred into num8; the finally block
					// releases the cursor even if iteration throws.
					SeedCursor<int> enumerator = ((SeedSequence<int>)new Sessions.ThreadBoundSession((608076398 - num) | num2) { Total = an2 }).GetEnumerator();
					try
					{
						while (((ICursor)enumerator).MoveNext())
						{
							int current = enumerator.Current();
							num8 ^= num9 - current << 2;
							num9 += num8 >> 3;
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Release();
						}
					}
					int num10 = num8;
					// num8 is scaled and reduced modulo a constant, and the result is added into
					// keyBase.
					int num11 = num10 * ((num ^ 1539812933) - num2) % (1568649749 + num + num2);
					keyBase ^= -~~-~-(-~-~~(num ^ 1606033558 ^ num2));
					keyBase += num11;
					key = keyBase;
					state = (state & (876511714 - num + num2)) ^ (1539807508 ^ num ^ num2);
					if (((int)flags & -~-~-~~-~(-608076415 + num - num2)) == 0)
					{
						state = (-1539370974 ^ num) + num2;
					}
				}
				else
				{
					keyBase = key;
				}
				// When state matches this value, a fixed three-character string is returned and no
				// entry is read.
				if (state == -1540864110 - num - num2)
				{
					char[] value = new char[3]
					{
						(char)(num + -608076344 ^ num2),
						'0',
						(char)(-1540907984 - num - num2)
					};
					text = new string(value);
					return text;
				}
				// An entry's stream offset is the id xored with constants and keyBase.
				int num13 = id ^ ((num ^ -1702919107) + num2) ^ keyBase;
				num13 ^= (-1381755030 - num) ^ num2;
				reader.GetStream().Position = num13;
				if (sharedKey != null)
				{
					ha = sharedKey;
				}
				else
				{
					short num14;
					if (keyLength == -1)
					{
						num14 = (short)(reader.ReadInt16() ^ (num + -608074586 - num2) ^ num13);
					}
					else
					{
						num14 = keyLength;
					}
					if (num14 == 0)
					{
						ha = null;
					}
					else
					{
						ha = reader.ReadBytes(num14);
						int num16 = 0;
						while (num16 != ha.Length)
						{
							// Byte i is xored with byte (i & 3) of key, lowest first; for i = 5
							// the shift is 8, so it uses key's second byte.
							ha[num16] ^= (byte)(key >> ((3 & num16) << 3));
							num16++;
						}
					}
				}
				// The header word either marks a redirect or carries the length in its low bits
				// and three flag bits.
				num17 = reader.ReadInt32() ^ num13 ^ -~-~~-(-~~-~(num ^ -833935921 ^ num2)) ^ keyBase;
				if (num17 == ((num + 1540908070) | num2))
				{
					byte[] array2 = reader.ReadBytes(4);
					id = (-1900946415 - num + num2) ^ keyBase;
					// The new id is read from the four bytes in the order 1, 3, 0, 2 from high to
					// low, then xored with the negated constant.
					id = (array2[2] | (array2[3] << 16) | (array2[0] << 8) | (array2[1] << 24)) ^ -id;
					redirected = true;
					continue;
				}
				int num18 = state;
				num19 = (-608635634 + num) ^ num2;
				num20 = num18 - 12;
				num21 = num17;
				num17 &= -1272472617 - num - num2;
				array = reader.ReadBytes(num17);
				token = publicKeyToken;
			}
			break;
		}
		// The flags choose 8-bit characters, compressed content, and whether the result stays out
		// of the cache.
		bool asAscii = (num21 & ((465665424 + num) ^ num2)) != 0;
		bool compressed = (num21 & (606575576 - num - num2)) != 0;
		bool transient = (num21 & ((num + -1144947312) ^ num2)) != 0;
		byte[] array4 = array;
		byte[] array5 = ha;
		byte b = array5[1];
		int num23 = array4.Length;
		byte b2 = (byte)((11 + num23) ^ (b + 7));
		uint num22 = (array5[0] | ((uint)array5[2] << 8)) + ((uint)b2 << 3);
		ushort num24 = 0;
		// A congruential state advances on even i and supplies 16 bits for two bytes, low byte
		// first; each byte is also xored with the entry key's byte 1 and the previous masked byte
		// plus 3, so byte i depends on byte i-1.
		for (int i = 0; i < num23; i++)
		{
			if ((i & 1) == 0)
			{
				num22 = num22 * (uint)((-1539458963 ^ num) + num2) + (uint)((num + -610335917) ^ num2);
				num24 = (ushort)(num22 >> 16);
			}
			byte b3 = (byte)num24;
			num24 >>= 8;
			byte b4 = array4[i];
			array4[i] = (byte)(b ^ b4 ^ (3 + b2) ^ b3);
			b2 = b4;
		}
		array = array4;
		if ((token != null) != (num20 + 12 != num19))
		{
			for (int j = 0; j < num17; j++)
			{
				// Byte j is xored with token[j & 7] rotated left by 3 bits.
				byte b5 = token[j & 7];
				b5 = (byte)((b5 << 3) | (b5 >> 5));
				array[j] = (byte)(array[j] ^ b5);
			}
		}
		byte[] array7;
		int maxLength;
		if (!compressed)
		{
			array7 = array;
			maxLength = num17;
		}
		else
		{
			// Compressed content begins with its output length, read from bytes 1, 0, 3, 2 from
			// high to low; unpacking starts at offset 4.
			maxLength = array[2] | (array[0] << 16) | (array[3] << 8) | (array[1] << 24);
			array7 = new byte[maxLength];
			Decompress(array, 4, array7);
		}
		if (asAscii && num20 == num19 - 12)
		{
			char[] array8 = new char[maxLength];
			for (int k = 0; k < maxLength; k++)
			{
				array8[k] = (char)array7[k];
			}
			text = new string(array8);
		}
		else
		{
			// Any other case decodes UTF-16 little-endian over the whole buffer.
			text = Encoding.Unicode.GetString(array7, 0, array7.Length);
		}
		num20 += (-1540907945 - num - num2 + (num20 & 3)) << 5;
		// If state drifted from its expected value, the text is replaced with a number formatted
		// from id and length.
		if (num20 != (num19 - 12) + (((1539802095 ^ num ^ num2) + ((num19 - 12) & 3)) << 5))
		{
			int num26 = (id + num17) ^ (num + -607139832 - num2) ^ (num20 & (608077693 - num + num2));
			StringBuilder stringBuilder2 = new StringBuilder();
			int format = num + -608076312 - num2;
			stringBuilder2.Append((char)(byte)format);
			text = num26.ToString(stringBuilder2.ToString());
		}
		// Transient entries and calls with store false are returned without being cached.
		if (!transient & store)
		{
			text = string.Intern(text);
			cache[id] = text;
			// At a fixed cache size the reader and key material are released; later misses reopen
			// the resource.
			if (cache.Count == 608076487 - num + num2)
			{
				lock (cache)
				{
					reader.Close();
					reader = null;
					sharedKey = null;
					publicKeyToken = null;
				}
			}
		}
		return text;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			// If GetName throws, the name is parsed from FullName instead.
			return new AssemblyName(assembly.FullName);
		}
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
		// An empty token becomes null, so callers only need to test for null.
		if (publicKeyToken != null && publicKeyToken.Length == 0)
		{
			publicKeyToken = null;
		}
		return publicKeyToken;
	}

	/// <summary>
	/// Returns true when the frame just after index comes from an assembly whose 8-byte token
	/// matches at its first and last bytes, or when any later frame belongs to this assembly.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace stackTrace, int index)
	{
		StackFrame frame = stackTrace.GetFrame(++index);
		Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName assemblyName = GetAssemblyName(assembly);
			byte[] array = GetPublicKeyToken(assemblyName);
			if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
			{
				return true;
			}
		}
		while ((frame = stackTrace.GetFrame(++index)) != null)
		{
			assembly = frame.GetMethod()?.DeclaringType?.Assembly;

            if (assembly != null && assembly == typeof(StringResources).Assembly)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every eight items are governed by one control byte. A set bit means a back-reference: length
    /// is the first byte's top 6 bits plus 3, and distance is the low 10 bits of both bytes. For
    /// 0x0C, 0x05 that copies 6 bytes from 5 back, and overlapping copies repeat the pattern.
    /// </summary>
    private static void Decompress(byte[] input, int offset, byte[] output)
	{
		int i = 0;
		int control = 0;
		// Starting at 128 makes the first shift reach 256, which loads a control byte before any
		// item.
		int bit = 128;
		while (i < output.Length)
		{
			if ((bit = bit << 1) == 256)
			{
				bit = 1;
				control = input[offset++];
			}
			if ((control & bit) != 0)
			{
				int num7 = (input[offset] >> 2) + 3;
				int num8 = ((input[offset] << 8) | input[offset + 1]) & 0x3FF;
				offset += 2;
				int num9 = i - num8;
                if (num9 >= 0)
                {
					while (--num7 >= 0 && i < output.Length)
					{
						output[i++] = output[num9++];
					}
                    continue;
                }
                // A reference that points before the start stops unpacking, leaving the remaining
                // output zero.
                return;
            }
            output[i++] = input[offset++];
		}
    }

	private sealed partial class PayloadReader
	{
		private Stream stream;

		private byte[] buffer;

		public PayloadReader(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}
	}
}
