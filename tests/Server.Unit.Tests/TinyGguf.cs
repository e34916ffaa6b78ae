/*
 * Writes a GGUF file byte by byte: a vocabulary of control, byte-fallback and word tokens, a list
 * of typed key/value metadata entries, then tensor descriptors whose offsets point into a 32-byte
 * aligned section of float32 weights. Str and Cat are the only encoders: every string is a uint64
 * length followed by UTF-8, and every record is plain concatenation in the machine's byte order.
 * The fixed random seed makes every run produce the same bytes.
 */
using System.Text;

namespace Server.Unit.Tests;

// A 176 KB llama model with random weights and a ChatML chat template, written at run time (the
// same layout as shared/tools/make_tiny_gguf.py). The Server tests use it too.
public static class TinyGguf
{
    /// <summary>
    /// GGUF value-type tags, written after each metadata key and, inside an array value, before the
    /// element count.
    /// </summary>
    const uint U32 = 4, I32 = 5, F32 = 6, STR = 8, ARR = 9;

    public static string Write(string path)
    {
        var rnd = new Random(1);
        int nEmbd = 32, nFf = 64, nLayer = 2, nHead = 4, nCtx = 256;
        var toks = new List<string> { "<unk>", "<s>", "</s>" };
        // Scores and types stay parallel to toks index for index, because all three arrays are
        // written with the same count.
        var scores = new List<float> { 0, 0, 0 };
        var types = new List<int> { 2, 3, 3 };
        // 256 byte tokens, <0x00> to <0xFF>, so any input byte can still be tokenized.
        for (int b = 0; b < 256; b++) { toks.Add($"<0x{b:X2}>"); scores.Add(0); types.Add(6); }
        var words = new List<string> { "\u2581" };
        words.AddRange("the a is of and to in Paris capital France hello world yes no ok".Split(' ').Select(w => "\u2581" + w));
        words.AddRange("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ?.,!".Select(c => c.ToString()));
        // Words score 0, -1, -2 and so on, so earlier entries rank higher; the vocabulary ends up
        // as 3 + 256 + 72 = 331 tokens.
        for (int i = 0; i < words.Count; i++) { toks.Add(words[i]); scores.Add(-i); types.Add(1); }

        var kv = new List<byte[]>();
        // Each metadata entry is the key string, a uint32 type tag, then the already encoded
        // value.
        void Add(string key, uint type, byte[] value) => kv.Add(Cat(Str(key), BitConverter.GetBytes(type), value));
        Add("general.architecture", STR, Str("llama"));
        Add("general.name", STR, Str("tiny-random"));
        Add("general.alignment", U32, BitConverter.GetBytes(32u));
        // The rope dimension is the per-head size, 32 / 4 = 8.
        foreach (var (k, v) in new[] { ("context_length", nCtx), ("embedding_length", nEmbd), ("block_count", nLayer), ("feed_forward_length", nFf), ("attention.head_count", nHead), ("attention.head_count_kv", nHead), ("rope.dimension_count", nEmbd / nHead) })
            Add("llama." + k, U32, BitConverter.GetBytes((uint)v));
        Add("llama.attention.layer_norm_rms_epsilon", F32, BitConverter.GetBytes(1e-5f));
        Add("tokenizer.ggml.model", STR, Str("llama"));
        Add("tokenizer.chat_template", STR, Str("{% for m in messages %}{{'<|im_start|>' + m['role'] + '\\n' + m['content'] + '<|im_end|>\\n'}}{% endfor %}{% if add_generation_prompt %}{{'<|im_start|>assistant\\n'}}{% endif %}"));
        // An array value is the element type, a uint64 element count, then the elements back to
        // back.
        Add("tokenizer.ggml.tokens", ARR, Cat(BitConverter.GetBytes(STR), BitConverter.GetBytes((ulong)toks.Count), Cat(toks.Select(Str).ToArray())));
        Add("tokenizer.ggml.scores", ARR, Cat(BitConverter.GetBytes(F32), BitConverter.GetBytes((ulong)toks.Count), Cat(scores.Select(BitConverter.GetBytes).ToArray())));
        Add("tokenizer.ggml.token_type", ARR, Cat(BitConverter.GetBytes(I32), BitConverter.GetBytes((ulong)toks.Count), Cat(types.Select(BitConverter.GetBytes).ToArray())));
        foreach (var (k, v) in new[] { ("bos_token_id", 1u), ("eos_token_id", 2u), ("unknown_token_id", 0u) })
            Add("tokenizer.ggml." + k, U32, BitConverter.GetBytes(v));

        // Dimensions are listed innermost first: the embedding and output tensors are 32 by 331.
        var tensors = new List<(string, ulong[])> { ("token_embd.weight", new ulong[] { (ulong)nEmbd, (ulong)toks.Count }), ("output_norm.weight", new ulong[] { (ulong)nEmbd }), ("output.weight", new ulong[] { (ulong)nEmbd, (ulong)toks.Count }) };
        for (int i = 0; i < nLayer; i++)
        {
            string p = $"blk.{i}.";
            ulong e = (ulong)nEmbd, f = (ulong)nFf;
            tensors.AddRange(new[] { (p + "attn_norm.weight", new[] { e }), (p + "attn_q.weight", new[] { e, e }), (p + "attn_k.weight", new[] { e, e }), (p + "attn_v.weight", new[] { e, e }), (p + "attn_output.weight", new[] { e, e }), (p + "ffn_norm.weight", new[] { e }), (p + "ffn_gate.weight", new[] { e, f }), (p + "ffn_up.weight", new[] { e, f }), (p + "ffn_down.weight", new[] { f, e }) });
        }
        var infos = new List<byte[]>();
        var datas = new List<byte[]>();
        ulong off = 0;
        foreach (var (name, dims) in tensors)
        {
            // The element count is the product of the dimensions, 32 x 331 = 10,592 for
            // token_embd.
            ulong n = dims.Aggregate(1ul, (a, d) => a * d);
            var data = new byte[n * 4];
            for (ulong j = 0; j < n; j++)
                BitConverter.GetBytes(name.EndsWith("norm.weight") ? 1f : (float)(rnd.NextDouble() * 0.4 - 0.2)).CopyTo(data, (int)(j * 4));
            // A descriptor is the name, dimension count, each dimension as uint64, type 0 for
            // float32, and the offset counted from the start of the data section.
            infos.Add(Cat(Str(name), BitConverter.GetBytes((uint)dims.Length), Cat(dims.Select(BitConverter.GetBytes).ToArray()), BitConverter.GetBytes(0u), BitConverter.GetBytes(off)));
            // Rounds each tensor up to 32 bytes: a 132-byte tensor would get (32 - 4) % 32 = 28
            // bytes of padding, while a multiple of 32 gets 0.
            int pad = (32 - data.Length % 32) % 32;
            datas.Add(Cat(data, new byte[pad]));
            off += (ulong)(data.Length + pad);
        }
        // Magic, format version 3, then the tensor and metadata counts as uint64 ahead of the
        // entries themselves.
        var hdr = Cat(Encoding.ASCII.GetBytes("GGUF"), BitConverter.GetBytes(3u), BitConverter.GetBytes((ulong)tensors.Count), BitConverter.GetBytes((ulong)kv.Count), Cat(kv.ToArray()), Cat(infos.ToArray()));
        // Pads the header so the data section starts on the 32-byte alignment declared in
        // general.alignment.
        hdr = Cat(hdr, new byte[(32 - hdr.Length % 32) % 32]);
        File.WriteAllBytes(path, Cat(hdr, Cat(datas.ToArray())));
        return path;
    }

    static byte[] Str(string s) { var b = Encoding.UTF8.GetBytes(s); return Cat(BitConverter.GetBytes((ulong)b.Length), b); }
    static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}
