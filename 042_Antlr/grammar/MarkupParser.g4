// Parser for the markup template language; tokens and examples in MarkupLexer.g4.
// The rules are those of src/IMarkupParserListener.cs, in the same order.
parser grammar MarkupParser;

options { tokenVocab = MarkupLexer; }

document : ( text | tag )* EOF ;

text : SEA_TEXT | JSON_OBJ_START | JSON_OBJ_EMPTY ;

tag
    : literal
    | name_word
    | name_path
    | offsetable
    | now
    | iif
    | name_exp
    | name_any
    | field_join
    | field
    ;

literal : OPEN_LITERAL ( CLOSE | literal_format ) ;
literal_format : FORMAT_SEP format ;

name_word : OPEN_WORD_PAIR WORD_PAIR_VALUE ( CLOSE | name_word_format ) ;
name_word_format : FORMAT_SEP format ;

name_path : OPEN_PATH_PAIR PATH_PAIR_VALUE ( CLOSE | name_path_format ) ;
name_path_format : FORMAT_SEP format ;

offsetable : OPEN_OFFSETABLE OFFSET_OP? OFFSET_VAL? ( CLOSE | offsetable_format ) ;
offsetable_format : FORMAT_SEP format ;

now : OPEN_NOW NOW_OFFSET_OP? NOW_OFFSET_VAL? ( CLOSE | now_format ) ;
now_format : FORMAT_SEP format ;

iif : OPEN_IIF iif_cond IIF_COMMA iif_true_exp IIF_COMMA iif_false_exp CLOSE_IIF ( CLOSE | iif_format ) ;
iif_cond : iif_left_operand iif_operator iif_right_operand ;
iif_left_operand : IIF_TEXT ;
iif_operator : IIF_OP ;
iif_right_operand : IIF_TEXT? ;
iif_true_exp : ( IIF_TEXT | IIF_OP )* ;
iif_false_exp : ( IIF_TEXT | IIF_OP )* ;
iif_format : FORMAT_SEP format ;

name_exp : OPEN_EXP_PAIR ncalc_exp ( CLOSE | name_exp_format ) ;
ncalc_exp : ( NCALC_NAME | NCALC_TEXT | NCALC_STRING | NCALC_QUOTED | NCALC_DATE )+ ;
name_exp_format : FORMAT_SEP format ;

name_any : OPEN_ANY_PAIR ANY_PAIR_VALUE ( CLOSE | name_any_format ) ;
name_any_format : FORMAT_SEP format ;

field_join : OPEN_JOIN JOIN_FIELD_TEXT join_text? ( CLOSE | join_format ) ;
join_text : OPEN_JOIN_TEXT JOIN_TEXT? CLOSE_JOIN_TEXT ;
join_format : FORMAT_SEP format ;

field : OPEN_FIELD FIELD_TEXT ( CLOSE | field_format ) ;
field_format : FORMAT_SEP format ;

// Every format but the date/time one is followed by the tag's closing brace; the date/time format
// takes that brace into its own closing token.
format
    : ( format_mid | format_num | format_literal | format_rex ) CLOSE
    | format_datetime
    ;
format_mid : OPEN_FORMAT_MID ( format_mid_arg ( MID_COMMA format_mid_arg )* )? CLOSE_FORMAT_MID ;
format_mid_arg : FORMAT_MID_ARG ;
format_num : OPEN_FORMAT_NUM format_num_arg CLOSE_FORMAT_NUM ;
format_num_arg : FORMAT_NUM_TEXT ;
format_literal : FORMAT_LITERAL ;
format_rex : OPEN_FORMAT_REX rex_pattern ( REX_SEP rex_replacement? ( REX_SEP rex_options? )? )? ;
rex_pattern : REX_TEXT ;
rex_replacement : REX_TEXT ;
rex_options : REX_TEXT ;
format_datetime : FORMAT_DATETIME CLOSE_FORMAT_DATETIME ;
