// Stand-in for the native Eden library Forest.dll: a small JSON reader and number formatting,
// for the parcel file (see Storage.cpp).
#pragma once

#include <string>
#include <utility>
#include <vector>

// Only the extern "C" entry points of Forest.cpp are exported from the library.
#pragma GCC visibility push(hidden)

namespace eden
{
    struct JsonValue
    {
        enum class Type { Null, Bool, Number, String, Array, Object };

        Type type = Type::Null;
        bool boolean = false;
        double number = 0.0;
        std::string text;
        std::vector<JsonValue> items;                           // array elements
        std::vector<std::pair<std::string, JsonValue>> members; // object members, in file order

        // Member of an object, or a null value when absent.
        const JsonValue& operator[](const std::string& key) const;
        // Element of an array, or a null value when absent.
        const JsonValue& operator[](size_t index) const;

        double Num(double fallback = 0.0) const { return type == Type::Number ? number : fallback; }
        bool Bool(bool fallback = false) const { return type == Type::Bool ? boolean : fallback; }
        const std::string& Str() const { return text; }
    };

    // Parses a whole JSON text; false when it is not valid JSON.
    bool ParseJson(const std::string& text, JsonValue& value);

    // A JSON string literal (with quotes) for a text.
    std::string JsonString(const std::string& text);

    // A number with at most `decimals` decimals, without trailing zeros ("12.5", "3", "-0.25").
    std::string JsonNumber(double value, int decimals = 3);
}

#pragma GCC visibility pop
