// Stand-in for the native Eden library Forest.dll: 8-bit grey PNG reading and writing,
// with a small zlib inflate and deflate of its own.
#include "Png.h"

#include <cstdio>
#include <cstdlib>
#include <cstring>

namespace eden
{
    namespace
    {
        // ---- Tables shared by inflate and deflate (RFC 1951, 3.2.5) ----

        const uint16_t kLengthBase[29] = {3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                                          35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258};
        const uint8_t kLengthExtra[29] = {0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
                                          3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0};
        const uint16_t kDistBase[30] = {1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                                        257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145,
                                        8193, 12289, 16385, 24577};
        const uint8_t kDistExtra[30] = {0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
                                        7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13};

        // ---- Inflate ----

        struct BitReader
        {
            const uint8_t* data;
            size_t size;
            size_t pos = 0;
            uint32_t buffer = 0;
            int count = 0;
            bool failed = false;

            uint32_t Bits(int need)
            {
                while (count < need)
                {
                    if (pos >= size)
                    {
                        failed = true;
                        return 0;
                    }
                    buffer |= uint32_t(data[pos++]) << count;
                    count += 8;
                }
                uint32_t value = buffer & ((1u << need) - 1);
                buffer >>= need;
                count -= need;
                return value;
            }
        };

        // Canonical Huffman decoding table: number of codes of each length, symbols by code.
        struct Huffman
        {
            uint16_t count[16];
            uint16_t symbol[320];
        };

        bool BuildHuffman(Huffman& h, const uint8_t* lengths, int n)
        {
            std::memset(h.count, 0, sizeof(h.count));
            for (int i = 0; i < n; i++)
                h.count[lengths[i]]++;
            if (h.count[0] == n)
                return true; // no codes: allowed for an unused distance table
            int left = 1;
            for (int len = 1; len < 16; len++)
            {
                left = left * 2 - h.count[len];
                if (left < 0)
                    return false; // over-subscribed
            }
            uint16_t offsets[16];
            offsets[1] = 0;
            for (int len = 1; len < 15; len++)
                offsets[len + 1] = offsets[len] + h.count[len];
            for (int i = 0; i < n; i++)
                if (lengths[i] != 0)
                    h.symbol[offsets[lengths[i]]++] = uint16_t(i);
            return true;
        }

        int Decode(BitReader& in, const Huffman& h)
        {
            int code = 0, first = 0, index = 0;
            for (int len = 1; len < 16; len++)
            {
                code |= int(in.Bits(1));
                if (in.failed)
                    return -1;
                int count = h.count[len];
                if (code - count < first)
                    return h.symbol[index + (code - first)];
                index += count;
                first = (first + count) << 1;
                code <<= 1;
            }
            return -1;
        }

        bool InflateCodes(BitReader& in, std::vector<uint8_t>& out, const Huffman& lit, const Huffman& dist)
        {
            for (;;)
            {
                int symbol = Decode(in, lit);
                if (symbol < 0)
                    return false;
                if (symbol < 256)
                {
                    out.push_back(uint8_t(symbol));
                    continue;
                }
                if (symbol == 256)
                    return true;
                symbol -= 257;
                if (symbol >= 29)
                    return false;
                size_t length = kLengthBase[symbol] + in.Bits(kLengthExtra[symbol]);
                int d = Decode(in, dist);
                if (d < 0 || d >= 30)
                    return false;
                size_t distance = kDistBase[d] + in.Bits(kDistExtra[d]);
                if (in.failed || distance > out.size())
                    return false;
                size_t from = out.size() - distance;
                for (size_t i = 0; i < length; i++)
                    out.push_back(out[from + i]);
            }
        }

        bool InflateDynamic(BitReader& in, std::vector<uint8_t>& out)
        {
            static const uint8_t order[19] = {16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15};
            int nlen = int(in.Bits(5)) + 257;
            int ndist = int(in.Bits(5)) + 1;
            int ncode = int(in.Bits(4)) + 4;
            if (in.failed || nlen > 286 || ndist > 30)
                return false;
            uint8_t lengths[320] = {0};
            for (int i = 0; i < ncode; i++)
                lengths[order[i]] = uint8_t(in.Bits(3));
            Huffman codeLengths;
            if (!BuildHuffman(codeLengths, lengths, 19))
                return false;
            int index = 0;
            while (index < nlen + ndist)
            {
                int symbol = Decode(in, codeLengths);
                if (symbol < 0)
                    return false;
                if (symbol < 16)
                {
                    lengths[index++] = uint8_t(symbol);
                    continue;
                }
                uint8_t repeated = 0;
                int times;
                if (symbol == 16)
                {
                    if (index == 0)
                        return false;
                    repeated = lengths[index - 1];
                    times = 3 + int(in.Bits(2));
                }
                else if (symbol == 17)
                    times = 3 + int(in.Bits(3));
                else
                    times = 11 + int(in.Bits(7));
                if (index + times > nlen + ndist)
                    return false;
                while (times-- > 0)
                    lengths[index++] = repeated;
            }
            Huffman lit, dist;
            if (!BuildHuffman(lit, lengths, nlen) || !BuildHuffman(dist, lengths + nlen, ndist))
                return false;
            return InflateCodes(in, out, lit, dist);
        }

        bool InflateFixed(BitReader& in, std::vector<uint8_t>& out)
        {
            static Huffman lit, dist;
            static bool built = false;
            if (!built)
            {
                uint8_t lengths[320];
                int i = 0;
                for (; i < 144; i++) lengths[i] = 8;
                for (; i < 256; i++) lengths[i] = 9;
                for (; i < 280; i++) lengths[i] = 7;
                for (; i < 288; i++) lengths[i] = 8;
                BuildHuffman(lit, lengths, 288);
                for (i = 0; i < 30; i++) lengths[i] = 5;
                BuildHuffman(dist, lengths, 30);
                built = true;
            }
            return InflateCodes(in, out, lit, dist);
        }

        // ---- Deflate (one block of fixed Huffman codes, greedy LZ77 matches) ----

        struct BitWriter
        {
            std::vector<uint8_t>& out;
            uint32_t buffer = 0;
            int count = 0;

            explicit BitWriter(std::vector<uint8_t>& o) : out(o) {}

            void Bits(uint32_t value, int n) // least significant bit first
            {
                buffer |= value << count;
                count += n;
                while (count >= 8)
                {
                    out.push_back(uint8_t(buffer));
                    buffer >>= 8;
                    count -= 8;
                }
            }

            void Code(uint32_t code, int n) // Huffman codes go most significant bit first
            {
                uint32_t reversed = 0;
                for (int i = 0; i < n; i++)
                    reversed |= ((code >> i) & 1u) << (n - 1 - i);
                Bits(reversed, n);
            }

            void Flush()
            {
                if (count > 0)
                    out.push_back(uint8_t(buffer));
                buffer = 0;
                count = 0;
            }
        };

        void FixedLiteral(BitWriter& w, int symbol)
        {
            if (symbol < 144)
                w.Code(0x30 + symbol, 8);
            else if (symbol < 256)
                w.Code(0x190 + symbol - 144, 9);
            else if (symbol < 280)
                w.Code(symbol - 256, 7);
            else
                w.Code(0xC0 + symbol - 280, 8);
        }

        void FixedMatch(BitWriter& w, int length, int distance)
        {
            int l = 28;
            while (kLengthBase[l] > length)
                l--;
            FixedLiteral(w, 257 + l);
            w.Bits(uint32_t(length - kLengthBase[l]), kLengthExtra[l]);
            int d = 29;
            while (kDistBase[d] > distance)
                d--;
            w.Code(uint32_t(d), 5);
            w.Bits(uint32_t(distance - kDistBase[d]), kDistExtra[d]);
        }

        uint32_t Adler32(const uint8_t* data, size_t size)
        {
            uint32_t a = 1, b = 0;
            for (size_t i = 0; i < size; i++)
            {
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        uint32_t Crc32(const uint8_t* data, size_t size, uint32_t crc = 0)
        {
            static uint32_t table[256];
            static bool built = false;
            if (!built)
            {
                for (uint32_t n = 0; n < 256; n++)
                {
                    uint32_t c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                built = true;
            }
            crc = ~crc;
            for (size_t i = 0; i < size; i++)
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        uint32_t ReadBE32(const uint8_t* p)
        {
            return (uint32_t(p[0]) << 24) | (uint32_t(p[1]) << 16) | (uint32_t(p[2]) << 8) | p[3];
        }

        void PushBE32(std::vector<uint8_t>& out, uint32_t v)
        {
            out.push_back(uint8_t(v >> 24));
            out.push_back(uint8_t(v >> 16));
            out.push_back(uint8_t(v >> 8));
            out.push_back(uint8_t(v));
        }

        int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = std::abs(p - a), pb = std::abs(p - b), pc = std::abs(p - c);
            if (pa <= pb && pa <= pc)
                return a;
            return pb <= pc ? b : c;
        }

        bool ReadFile(const std::string& path, std::vector<uint8_t>& bytes)
        {
            FILE* f = std::fopen(path.c_str(), "rb");
            if (!f)
                return false;
            uint8_t chunk[65536];
            size_t n;
            while ((n = std::fread(chunk, 1, sizeof(chunk), f)) > 0)
                bytes.insert(bytes.end(), chunk, chunk + n);
            std::fclose(f);
            return true;
        }
    }

    bool ZlibInflate(const uint8_t* data, size_t size, std::vector<uint8_t>& out)
    {
        if (size < 2 || (data[0] & 0x0F) != 8 || ((data[0] << 8) | data[1]) % 31 != 0)
            return false;
        BitReader in{data + 2, size - 2};
        int last;
        do
        {
            last = int(in.Bits(1));
            int type = int(in.Bits(2));
            if (in.failed)
                return false;
            bool ok;
            if (type == 0)
            {
                in.buffer = 0; // stored block: skip to the byte boundary
                in.count = 0;
                if (in.pos + 4 > in.size)
                    return false;
                size_t len = in.data[in.pos] | (in.data[in.pos + 1] << 8);
                in.pos += 4;
                if (in.pos + len > in.size)
                    return false;
                out.insert(out.end(), in.data + in.pos, in.data + in.pos + len);
                in.pos += len;
                ok = true;
            }
            else if (type == 1)
                ok = InflateFixed(in, out);
            else if (type == 2)
                ok = InflateDynamic(in, out);
            else
                ok = false;
            if (!ok)
                return false;
        } while (!last);
        return true;
    }

    std::vector<uint8_t> ZlibDeflate(const std::vector<uint8_t>& data)
    {
        const int kWindow = 32768, kHashSize = 1 << 15, kMaxChain = 48;
        std::vector<uint8_t> out = {0x78, 0x01};
        BitWriter w(out);
        w.Bits(1, 1); // last block
        w.Bits(1, 2); // fixed Huffman codes
        std::vector<int> head(kHashSize, -1), prev(data.size(), -1);
        auto hashAt = [&](size_t i) {
            return int(((data[i] << 10) ^ (data[i + 1] << 5) ^ data[i + 2]) & (kHashSize - 1));
        };
        auto insert = [&](size_t i) {
            if (i + 2 < data.size())
            {
                int h = hashAt(i);
                prev[i] = head[h];
                head[h] = int(i);
            }
        };
        size_t i = 0;
        while (i < data.size())
        {
            int bestLength = 0, bestDistance = 0;
            if (i + 2 < data.size())
            {
                int candidate = head[hashAt(i)];
                for (int chain = 0; candidate >= 0 && chain < kMaxChain; chain++)
                {
                    int distance = int(i) - candidate;
                    if (distance > kWindow)
                        break;
                    int length = 0;
                    while (length < 258 && i + length < data.size() && data[candidate + length] == data[i + length])
                        length++;
                    if (length > bestLength)
                    {
                        bestLength = length;
                        bestDistance = distance;
                        if (length == 258)
                            break;
                    }
                    candidate = prev[candidate];
                }
            }
            if (bestLength >= 3)
            {
                FixedMatch(w, bestLength, bestDistance);
                for (int k = 0; k < bestLength; k++)
                    insert(i + k);
                i += bestLength;
            }
            else
            {
                FixedLiteral(w, data[i]);
                insert(i);
                i++;
            }
        }
        FixedLiteral(w, 256);
        w.Flush();
        PushBE32(out, Adler32(data.data(), data.size()));
        return out;
    }

    bool ReadPng(const std::string& path, GreyImage& image)
    {
        std::vector<uint8_t> file;
        static const uint8_t signature[8] = {137, 80, 78, 71, 13, 10, 26, 10};
        if (!ReadFile(path, file) || file.size() < 8 || std::memcmp(file.data(), signature, 8) != 0)
            return false;

        uint32_t width = 0, height = 0;
        int depth = 0, colour = 0, interlace = 0;
        std::vector<uint8_t> palette, compressed;
        size_t pos = 8;
        while (pos + 12 <= file.size())
        {
            uint32_t length = ReadBE32(&file[pos]);
            std::string type(reinterpret_cast<const char*>(&file[pos + 4]), 4);
            const uint8_t* body = &file[pos + 8];
            if (pos + 12 + size_t(length) > file.size())
                return false;
            if (type == "IHDR" && length >= 13)
            {
                width = ReadBE32(body);
                height = ReadBE32(body + 4);
                depth = body[8];
                colour = body[9];
                interlace = body[12];
            }
            else if (type == "PLTE")
                palette.assign(body, body + length);
            else if (type == "IDAT")
                compressed.insert(compressed.end(), body, body + length);
            else if (type == "IEND")
                break;
            pos += 12 + size_t(length);
        }
        int channels = colour == 0 ? 1 : colour == 2 ? 3 : colour == 3 ? 1 : colour == 4 ? 2 : colour == 6 ? 4 : 0;
        if (width == 0 || height == 0 || width > 16384 || height > 16384 || channels == 0 || interlace != 0)
            return false;
        if (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16)
            return false;

        std::vector<uint8_t> raw;
        if (!ZlibInflate(compressed.data(), compressed.size(), raw))
            return false;
        size_t bitsPerPixel = size_t(channels) * depth;
        size_t stride = (width * bitsPerPixel + 7) / 8;
        size_t bpp = bitsPerPixel >= 8 ? bitsPerPixel / 8 : 1;
        if (raw.size() < height * (stride + 1))
            return false;

        // Undo the scanline filters in place.
        std::vector<uint8_t> lines(height * stride);
        for (uint32_t y = 0; y < height; y++)
        {
            int filter = raw[y * (stride + 1)];
            const uint8_t* src = &raw[y * (stride + 1) + 1];
            uint8_t* dst = &lines[y * stride];
            const uint8_t* up = y > 0 ? &lines[(y - 1) * stride] : nullptr;
            for (size_t x = 0; x < stride; x++)
            {
                int a = x >= bpp ? dst[x - bpp] : 0;
                int b = up ? up[x] : 0;
                int c = (up && x >= bpp) ? up[x - bpp] : 0;
                int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                dst[x] = uint8_t(src[x] + predictor);
            }
        }

        // One sample, scaled to 8 bits (palette indices are left as they are).
        auto sample = [&](const uint8_t* line, size_t index) -> int {
            if (depth == 8)
                return line[index];
            if (depth == 16)
                return line[index * 2];
            size_t bit = index * depth;
            int value = (line[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
            return colour == 3 ? value : value * 255 / ((1 << depth) - 1);
        };

        image.width = width;
        image.height = height;
        image.pixels.assign(size_t(width) * height, 0);
        for (uint32_t y = 0; y < height; y++)
        {
            const uint8_t* line = &lines[y * stride];
            for (uint32_t x = 0; x < width; x++)
            {
                int value;
                if (colour == 0 || colour == 4)
                    value = sample(line, size_t(x) * channels);
                else if (colour == 2 || colour == 6)
                    value = (sample(line, size_t(x) * channels) + sample(line, size_t(x) * channels + 1) +
                             sample(line, size_t(x) * channels + 2) + 1) / 3;
                else
                {
                    size_t entry = size_t(sample(line, x)) * 3;
                    value = entry + 2 < palette.size() ? (palette[entry] + palette[entry + 1] + palette[entry + 2] + 1) / 3 : 0;
                }
                image.pixels[size_t(y) * width + x] = uint8_t(value);
            }
        }
        return true;
    }

    bool WritePng(const std::string& path, const GreyImage& image)
    {
        // Filter each row with the filter (none, sub or up) that gives the smallest sum of values.
        std::vector<uint8_t> raw;
        raw.reserve(size_t(image.width + 1) * image.height);
        for (uint32_t y = 0; y < image.height; y++)
        {
            const uint8_t* row = &image.pixels[size_t(y) * image.width];
            const uint8_t* up = y > 0 ? row - image.width : nullptr;
            long best = -1;
            int bestFilter = 0;
            for (int filter = 0; filter < 3; filter++)
            {
                if (filter == 2 && !up)
                    continue;
                long sum = 0;
                for (uint32_t x = 0; x < image.width; x++)
                {
                    int predictor = filter == 1 ? (x > 0 ? row[x - 1] : 0) : filter == 2 ? up[x] : 0;
                    sum += std::abs(int(int8_t(uint8_t(row[x] - predictor))));
                }
                if (best < 0 || sum < best)
                {
                    best = sum;
                    bestFilter = filter;
                }
            }
            raw.push_back(uint8_t(bestFilter));
            for (uint32_t x = 0; x < image.width; x++)
            {
                int predictor = bestFilter == 1 ? (x > 0 ? row[x - 1] : 0) : bestFilter == 2 ? up[x] : 0;
                raw.push_back(uint8_t(row[x] - predictor));
            }
        }

        std::vector<uint8_t> png = {137, 80, 78, 71, 13, 10, 26, 10};
        auto chunk = [&png](const char* type, const std::vector<uint8_t>& body) {
            PushBE32(png, uint32_t(body.size()));
            size_t start = png.size();
            png.insert(png.end(), type, type + 4);
            png.insert(png.end(), body.begin(), body.end());
            PushBE32(png, Crc32(&png[start], png.size() - start));
        };
        std::vector<uint8_t> header;
        PushBE32(header, image.width);
        PushBE32(header, image.height);
        header.insert(header.end(), {8, 0, 0, 0, 0}); // 8-bit grey, no interlace
        chunk("IHDR", header);
        chunk("IDAT", ZlibDeflate(raw));
        chunk("IEND", {});

        FILE* f = std::fopen(path.c_str(), "wb");
        if (!f)
            return false;
        bool ok = std::fwrite(png.data(), 1, png.size(), f) == png.size();
        return std::fclose(f) == 0 && ok;
    }
}
