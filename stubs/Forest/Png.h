// Stand-in for the native Eden library Forest.dll: 8-bit grey PNG reading and writing.
//
// The parcel maps live in PNG files (the ground folders that the parcel editor writes, and the
// "<parcel>.data/" folder beside a saved parcel). This small codec has its own inflate (stored,
// fixed and dynamic Huffman blocks) and a small deflate (fixed Huffman codes with LZ77 matches).
#pragma once

#include <cstdint>
#include <string>
#include <vector>

// Only the extern "C" entry points of Forest.cpp are exported from the library.
#pragma GCC visibility push(hidden)

namespace eden
{
    // An image reduced to one 8-bit value a pixel; row 0 is the top row of the file.
    struct GreyImage
    {
        uint32_t width = 0;
        uint32_t height = 0;
        std::vector<uint8_t> pixels; // width * height values
    };

    // Reads a PNG file (grey, grey+alpha, RGB, RGBA or palette, 1 to 16 bits, not interlaced).
    // Colour pixels become the mean of their red, green and blue values.
    bool ReadPng(const std::string& path, GreyImage& image);

    // Writes an 8-bit grey PNG file.
    bool WritePng(const std::string& path, const GreyImage& image);

    // zlib streams (RFC 1950/1951) for the image data.
    bool ZlibInflate(const uint8_t* data, size_t size, std::vector<uint8_t>& out);
    std::vector<uint8_t> ZlibDeflate(const std::vector<uint8_t>& data);
}

#pragma GCC visibility pop
