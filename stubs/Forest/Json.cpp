// Stand-in for the native Eden library Forest.dll: a small JSON reader and number formatting.
#include "Json.h"

#include <charconv>
#include <cmath>
#include <cstdio>
#include <cstdlib>

namespace eden
{
    namespace
    {
        const JsonValue kNull;

        struct Parser
        {
            const std::string& s;
            size_t pos = 0;

            void Skip()
            {
                while (pos < s.size() && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r'))
                    pos++;
            }

            bool Literal(const char* word)
            {
                size_t n = std::char_traits<char>::length(word);
                if (s.compare(pos, n, word) != 0)
                    return false;
                pos += n;
                return true;
            }

            static void AppendUtf8(std::string& out, unsigned code)
            {
                if (code < 0x80)
                    out += char(code);
                else if (code < 0x800)
                {
                    out += char(0xC0 | (code >> 6));
                    out += char(0x80 | (code & 0x3F));
                }
                else
                {
                    out += char(0xE0 | (code >> 12));
                    out += char(0x80 | ((code >> 6) & 0x3F));
                    out += char(0x80 | (code & 0x3F));
                }
            }

            bool String(std::string& out)
            {
                if (pos >= s.size() || s[pos] != '"')
                    return false;
                pos++;
                while (pos < s.size() && s[pos] != '"')
                {
                    char c = s[pos++];
                    if (c != '\\')
                    {
                        out += c;
                        continue;
                    }
                    if (pos >= s.size())
                        return false;
                    char e = s[pos++];
                    switch (e)
                    {
                        case 'n': out += '\n'; break;
                        case 't': out += '\t'; break;
                        case 'r': out += '\r'; break;
                        case 'b': out += '\b'; break;
                        case 'f': out += '\f'; break;
                        case 'u':
                            if (pos + 4 > s.size())
                                return false;
                            AppendUtf8(out, unsigned(std::strtoul(s.substr(pos, 4).c_str(), nullptr, 16)));
                            pos += 4;
                            break;
                        default: out += e; break; // \" \\ \/
                    }
                }
                if (pos >= s.size())
                    return false;
                pos++;
                return true;
            }

            bool Value(JsonValue& v, int depth)
            {
                if (depth > 64)
                    return false;
                Skip();
                if (pos >= s.size())
                    return false;
                char c = s[pos];
                if (c == '{')
                {
                    v.type = JsonValue::Type::Object;
                    pos++;
                    Skip();
                    if (pos < s.size() && s[pos] == '}')
                    {
                        pos++;
                        return true;
                    }
                    for (;;)
                    {
                        Skip();
                        std::string key;
                        if (!String(key))
                            return false;
                        Skip();
                        if (pos >= s.size() || s[pos] != ':')
                            return false;
                        pos++;
                        v.members.emplace_back(key, JsonValue());
                        if (!Value(v.members.back().second, depth + 1))
                            return false;
                        Skip();
                        if (pos < s.size() && s[pos] == ',')
                        {
                            pos++;
                            continue;
                        }
                        if (pos < s.size() && s[pos] == '}')
                        {
                            pos++;
                            return true;
                        }
                        return false;
                    }
                }
                if (c == '[')
                {
                    v.type = JsonValue::Type::Array;
                    pos++;
                    Skip();
                    if (pos < s.size() && s[pos] == ']')
                    {
                        pos++;
                        return true;
                    }
                    for (;;)
                    {
                        v.items.emplace_back();
                        if (!Value(v.items.back(), depth + 1))
                            return false;
                        Skip();
                        if (pos < s.size() && s[pos] == ',')
                        {
                            pos++;
                            continue;
                        }
                        if (pos < s.size() && s[pos] == ']')
                        {
                            pos++;
                            return true;
                        }
                        return false;
                    }
                }
                if (c == '"')
                {
                    v.type = JsonValue::Type::String;
                    return String(v.text);
                }
                if (Literal("true"))
                {
                    v.type = JsonValue::Type::Bool;
                    v.boolean = true;
                    return true;
                }
                if (Literal("false"))
                {
                    v.type = JsonValue::Type::Bool;
                    return true;
                }
                if (Literal("null"))
                    return true;
                // std::from_chars does not depend on the C locale (a host may set a French one).
                const char* start = s.c_str() + pos;
                auto result = std::from_chars(start, s.c_str() + s.size(), v.number);
                if (result.ec != std::errc())
                    return false;
                v.type = JsonValue::Type::Number;
                pos += size_t(result.ptr - start);
                return true;
            }
        };
    }

    const JsonValue& JsonValue::operator[](const std::string& key) const
    {
        for (const auto& member : members)
            if (member.first == key)
                return member.second;
        return kNull;
    }

    const JsonValue& JsonValue::operator[](size_t index) const
    {
        return index < items.size() ? items[index] : kNull;
    }

    bool ParseJson(const std::string& text, JsonValue& value)
    {
        Parser parser{text};
        if (!parser.Value(value, 0))
            return false;
        parser.Skip();
        return parser.pos == text.size();
    }

    std::string JsonString(const std::string& text)
    {
        std::string out = "\"";
        for (unsigned char c : text)
        {
            if (c == '"' || c == '\\')
            {
                out += '\\';
                out += char(c);
            }
            else if (c == '\n')
                out += "\\n";
            else if (c == '\r')
                out += "\\r";
            else if (c == '\t')
                out += "\\t";
            else if (c < 0x20)
            {
                char buffer[8];
                std::snprintf(buffer, sizeof(buffer), "\\u%04x", c);
                out += buffer;
            }
            else
                out += char(c);
        }
        return out + "\"";
    }

    std::string JsonNumber(double value, int decimals)
    {
        if (!std::isfinite(value))
            return "0";
        char buffer[64];
        auto result = std::to_chars(buffer, buffer + sizeof(buffer), value, std::chars_format::fixed, decimals);
        std::string out(buffer, result.ptr);
        if (out.find('.') != std::string::npos)
        {
            while (out.back() == '0')
                out.pop_back();
            if (out.back() == '.')
                out.pop_back();
        }
        if (out == "-0")
            out = "0";
        return out;
    }
}
